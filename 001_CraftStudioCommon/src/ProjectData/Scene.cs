/*
 * Saves a scene asset as a type byte, the format version, the tree's next node id, the node count
 * and then every node, and reads that layout back into a fresh NodeTree. Nodes are written
 * depth-first from each root, parent before children. Deserialize depends on that order: it links
 * each node to a parent it has already read, or adds it as a root. UpdateAssetReferences walks the
 * whole tree and hands the id mapping to every component of every node.
 */
using System;
using System.IO;
using CraftStudioCommon.ProjectData.Components;

namespace CraftStudioCommon.ProjectData {


public class Scene : Asset {
    #region Class methods
    public Scene(ushort _uiId) : base(_uiId) {
        NodeTree = new NodeTree<SceneNode>(0);
    }

    public NodeTree<SceneNode> NodeTree { get; private set; }

    public override void Serialize(BinaryWriter _writer) {
        _writer.Write((byte)ProjectEntryType.Scene);
        _writer.Write(CurrentFormatVersion);
        // The counter is stored so loading can restore it with SetNextNodeId rather than work it
        // out from the ids it reads.
        _writer.Write(NodeTree.NextNodeId);
        // Deserialize reads exactly this many nodes, so the count has to match the number of nodes
        // the root walk below writes.
        _writer.Write((ushort)NodeTree.NodesById.Count);
        foreach (SceneNode node in NodeTree.RootNodes) {
            SerializeBranch(node, _writer);
        }
    }

    /// <summary>
    /// Pre-order walk: a node is written before any of its children, so each parent id is already
    /// known when the loader reaches the child.
    /// </summary>
    private void SerializeBranch(SceneNode _node, BinaryWriter _writer) {
        _node.Serialize(_writer);
        foreach (SceneNode childNode in _node.Children) {
            SerializeBranch(childNode, _writer);
        }
    }

    public static Scene Deserialize(ushort _uiId, BinaryReader _reader) {
        ProjectEntryType type = (ProjectEntryType)_reader.ReadByte();
        if (type != ProjectEntryType.Scene) {
            throw new InvalidDataException();
        }
        Scene scene = new Scene(_uiId);
        // A stream that ends right after the type byte loads as an empty scene, with no version
        // check and no nodes.
        bool bEmptyFile = _reader.BaseStream.Position == _reader.BaseStream.Length;
        if (bEmptyFile) {
            return scene;
        }
        ushort uiFormatVersion = _reader.ReadUInt16();
        // Older versions are accepted and passed to SceneNode.Deserialize, which branches on the
        // version; only newer ones are rejected.
        if (uiFormatVersion > CurrentFormatVersion) {
            throw new NotSupportedException();
        }
        scene.NodeTree.SetNextNodeId(_reader.ReadUInt16());
        ushort uiNodeCount = _reader.ReadUInt16();
        for (ushort iNodeIndex = 0; iNodeIndex < uiNodeCount; ++iNodeIndex) {
            SceneNode node = SceneNode.Deserialize(scene.NodeTree, _reader, uiFormatVersion);
            // A repeated node id means the data is corrupt, so loading stops instead of
            // overwriting the earlier node.
            if (scene.NodeTree.NodesById.ContainsKey(node.NodeId)) {
                throw new InvalidDataException();
            }
            // Parents are always written before their children.
            SceneNode parentNode = null;
            // UInt16.MaxValue marks a root node. Any other parent id must belong to a node that
            // was read earlier in the stream.
            if (node.ParentNodeId != UInt16.MaxValue && !scene.NodeTree.NodesById.TryGetValue(node.ParentNodeId, out parentNode)) {
                throw new InvalidDataException();
            }
            scene.NodeTree.NodesById[node.NodeId] = node;
            if (parentNode != null) {
                parentNode.Children.Add(node);
            } else {
                scene.NodeTree.RootNodes.Add(node);
            }
        }
        return scene;
    }

    public override void UpdateAssetReferences(System.Collections.Generic.Dictionary<ushort, ushort> _aEntryMapping) {
        // Map component asset references.
        NodeTree.Walk(delegate(SceneNode node) {
            foreach (Component component in node.AllComponents) {
                component.UpdateAssetReferences(_aEntryMapping);
            }
        });
    }
    #endregion

    #region Constants
    public const ushort CurrentFormatVersion = 12;
    #endregion
}


} // End of namespace CraftStudioCommon.ProjectData
