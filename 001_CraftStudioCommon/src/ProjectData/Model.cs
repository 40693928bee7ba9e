/*
 * Stores a model asset made of a tree of box nodes, a texture and a list of animation ids, and
 * converts it to and from a binary stream. Serialize writes a type byte, the format version, the
 * next node id, the node count, then the nodes depth-first from each root, the texture and the
 * animation ids. Deserialize reads that same layout back and rebuilds the parent and child links
 * as the nodes arrive. UpdateAssetReferences rewrites the animation ids after entries are
 * renumbered.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class Model: Asset, ITextureAsset
	{
		/// <summary>
		/// This is the version Serialize writes. Deserialize accepts this version or any lower one
		/// and throws NotSupportedException for a higher one.
		/// </summary>
		public const ushort CurrentFormatVersion = 5;
		public const ushort DefaultTextureWidth = 64;
		public const ushort DefaultTextureHeight = 32;

		public NodeTree<ModelNode> NodeTree { get; private set; }
		public Texture Texture { get; set; }
		public List<ushort> Animations { get; private set; }

		/// <summary>
		/// Passing false for _bCreateTexture leaves Texture null, so that Deserialize can assign
		/// the texture it reads.
		/// </summary>
		public Model(ushort _uiId, bool _bCreateTexture) : base(_uiId)
		{
			NodeTree = new NodeTree<ModelNode>(0);
			Animations = new List<ushort>();
			if (_bCreateTexture) Texture = new Texture(DefaultTextureWidth, DefaultTextureHeight);
		}
		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Model);
			_writer.Write(CurrentFormatVersion);
			_writer.Write(NodeTree.NextNodeId);
			_writer.Write((ushort)NodeTree.NodesById.Count);
			// Each branch is written parent first. Deserialize relies on this, because a node's
			// parent must already have been read when the node arrives.
			foreach (var rootNode in NodeTree.RootNodes)
				SerializeBranch(rootNode, _writer);
			Texture.Serialize(_writer);
			_writer.Write((ushort)Animations.Count);
			foreach (var animationId in Animations)
				_writer.Write(animationId);
		}
		private void SerializeBranch(ModelNode _node, BinaryWriter _writer)
		{
			_node.Serialize(_writer);
			foreach (var node in _node.Children)
				SerializeBranch(node, _writer);
		}
		public static Model Deserialize(ushort _uiId, BinaryReader _reader)
		{
			var type = (ProjectEntryType)_reader.ReadByte();
			if (type != ProjectEntryType.Model)
				throw new InvalidDataException();

			ushort uiFormatVersion = _reader.ReadUInt16();
			if (uiFormatVersion > CurrentFormatVersion)
				throw new System.NotSupportedException();

			Model model = new Model(_uiId, false);
			model.NodeTree.SetNextNodeId(_reader.ReadUInt16());

			var uiNodeCount = _reader.ReadUInt16();
			for (ushort ii = 0; ii < uiNodeCount; ++ii)
			{
				var node = ModelNode.Deserialize(model.NodeTree, _reader, uiFormatVersion);
				if (model.NodeTree.NodesById.ContainsKey(node.NodeId))
					throw new InvalidDataException();
				// A parent id of ushort.MaxValue marks a root. Any other parent id must name a
				// node read earlier in the stream, so dangling or out-of-order parents throw
				// InvalidDataException.
				if (node.ParentNodeId != ushort.MaxValue && !model.NodeTree.NodesById.ContainsKey(node.ParentNodeId))
					throw new InvalidDataException();
				model.NodeTree.NodesById[node.NodeId] = node;
				if (node.ParentNodeId != ushort.MaxValue)
					model.NodeTree.NodesById[node.ParentNodeId].Children.Add(node);
				else
					model.NodeTree.RootNodes.Add(node);
			}
			model.Texture = Texture.Deserialize(_reader);
			// Streams older than version 3 carry no animation list, so Animations stays empty for
			// them.
			if (uiFormatVersion >= 3)
			{
				ushort uiAnimCount = _reader.ReadUInt16();
				for (ushort ii = 0; ii < uiAnimCount; ++ii)
					model.Animations.Add(_reader.ReadUInt16());
			}
			return model;
		}

		/// <summary>
		/// Ids missing from the mapping are dropped and the rest keep their order. For example,
		/// Animations [3, 7] with mapping {3→10} becomes [10].
		/// </summary>
		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
			List<ushort> newAnimationIds = new List<ushort>();
			foreach (var animationId in Animations)
			{
				ushort newId;
				if (_aEntryMapping.TryGetValue(animationId, out newId))
				{
					newAnimationIds.Add(newId);
				}
			}
			Animations = newAnimationIds;
		}
	}
}
