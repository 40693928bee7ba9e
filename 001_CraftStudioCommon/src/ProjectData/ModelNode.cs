using System;
using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// A box node in a model tree, holding its block size, local transform and per-quad UV layout.
	/// ParentNodeId equal to ushort.MaxValue marks a root node.
	/// </summary>
	public class ModelNode: Node<ModelNode>
	{
		public IntVector3 Size = new IntVector3(16);
		public Vector3 Position;
		public Vector3 PivotOffset;
		public Vector3 Scale;
		public Quaternion Orientation;
		public BlockUVUnwrapMode UVUnwrapMode;
		public Point[] UVQuadOffsets;
		public BlockUVQuadTransform[] UVQuadTransforms;

		public ModelNode(NodeTree<ModelNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
			: base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName)
		{
			// Identity scale and identity quaternion (0,0,0,1). With the all-zero struct defaults
			// the box would collapse.
			Scale.X = Scale.Y = Scale.Z = 1.0f;
			Orientation.X = Orientation.Y = Orientation.Z = 0.0f;
			Orientation.W = 1.0f;
			UVUnwrapMode = BlockUVUnwrapMode.Full;
			// Both UV arrays are sized once for a cube. Serialize writes them as they stand and
			// DeserializeBlock fills them by index, so their length must stay QuadsPerShape[Cube].
			UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
			UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];
			// The base offset uses Size.Z for both coordinates. With the default 16-cube this is
			// (16,16).
			SetupUVQuads(BlockUVUnwrapMode.Full, new Point(Size.Z), false);
		}
		/// <summary>
		/// Reserved for Deserialize, which reads every transform field from the stream, so no
		/// defaults are set here.
		/// </summary>
		protected ModelNode(NodeTree<ModelNode> _nodeTree): base(_nodeTree)
		{
			UVUnwrapMode = BlockUVUnwrapMode.Full;
			UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
			UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];
		}

		/// <summary>
		/// The field order here must match DeserializeBase followed by DeserializeBlock for the
		/// current format version. Size components are narrowed to ushort, so values outside
		/// 0..65535 wrap.
		/// </summary>
		public virtual void Serialize(BinaryWriter _writer)
		{
			// Write base:
			_writer.Write(NodeId);
			_writer.Write(ParentNodeId);
			_writer.Write(Name);
			_writer.Write(Position);
			_writer.Write(PivotOffset);
			_writer.Write(Scale);
			_writer.Write(Orientation);

			// Write block:
			_writer.Write((ushort)Size.X);
			_writer.Write((ushort)Size.Y);
			_writer.Write((ushort)Size.Z);
			_writer.Write((byte)UVUnwrapMode);
			foreach (Point uvOffset in UVQuadOffsets)
				_writer.Write(uvOffset);
			foreach (BlockUVQuadTransform uvTransform in UVQuadTransforms)
				_writer.Write((byte)uvTransform);
		}

		/// <summary>
		/// Versions 0 and 1 also take their UVs from the legacy path in DeserializeBlock. A block
		/// Id of 1 leaves Size and UVs at their constructor values.
		/// </summary>
		public static ModelNode Deserialize(NodeTree<ModelNode> _nodeTree, BinaryReader _reader, ushort _uiFormatVersion = Model.CurrentFormatVersion)
		{
			var node = new ModelNode(_nodeTree);
			if (_uiFormatVersion >= 4)
			{
				// There is no block Id anymore, only box nodes can be deserialized.
				node.DeserializeBase(_reader, _uiFormatVersion);
				node.DeserializeBlock(_reader, _uiFormatVersion);
			}
			else
			{
				// Prior to format version 4, nodes included a block Id.
				// This was in order to support custom types of model nodes.
				byte bBlockId = _reader.ReadByte();
				node.DeserializeBase(_reader, _uiFormatVersion);
				switch (bBlockId)
				{
					case 0: node.DeserializeBlock(_reader, _uiFormatVersion); break;
					// A plane node has no block data. Its two bytes are consumed so the next node
					// is read from the right offset.
					case 1: _reader.ReadUInt16(); break; // skip old plane facing
					default: throw new NotImplementedException();
				}
			}
			return node;
		}

		private void DeserializeBase(BinaryReader _reader, ushort _uiFormatVersion)
		{
			NodeId			= _reader.ReadUInt16();
			ParentNodeId	= _reader.ReadUInt16();
			Name			= _reader.ReadString();

			Position		= _reader.ReadVector3();
			PivotOffset		= _reader.ReadVector3();
			Scale			= _reader.ReadVector3();

			if (_uiFormatVersion >= 5)
			{
				// has orientation as quaternion
				Orientation	= _reader.ReadQuaternion();
			}
			else
			{
				// was encoded as an XYZ vector (Euler angles)
				var angles	= _reader.ReadVector3();
				// Old Euler angles are applied in X, then Y, then Z order. This must match how the
				// older format built its rotation.
				var matrix = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(angles.X), MonoHelpers.MatrixCreateRotationY(angles.Y)), MonoHelpers.MatrixCreateRotationZ(angles.Z));
				Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(matrix);
				MonoHelpers.NormalizeQuaternion(ref Orientation); // in case of numerical imprecisions
			}
		}
		private void DeserializeBlock(BinaryReader _reader, ushort _uiFormatVersion)
		{
			Size = new IntVector3(
				_reader.ReadUInt16(),
				_reader.ReadUInt16(),
				_reader.ReadUInt16());

			// Versions 0 and 1 stored only the cross-layout origin. Size.Z is added to both axes,
			// so an origin of (0,0) on a size of (4,8,2) gives a base of (2,2). UVUnwrapMode and
			// the transforms keep their constructor defaults.
			if (_uiFormatVersion == 0)
			{
				Vector2 vUVOffset =_reader.ReadVector2();
				// The stored float offset is truncated toward zero.
				Point uvBaseOffset = new Point((int)vUVOffset.X + Size.Z, (int)vUVOffset.Y + Size.Z);
				UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Cross, uvBaseOffset, Size);
			}
			else if (_uiFormatVersion == 1)
			{
				Point uvBaseOffset;
				uvBaseOffset.X = _reader.ReadUInt16() + Size.Z;
				uvBaseOffset.Y = _reader.ReadUInt16() + Size.Z;
				UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Cross, uvBaseOffset, Size);
			}
			else
			{
				// The enum byte is cast without a range check.
				UVUnwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();
				int uvQuadCount = BlockLayout.QuadsPerShape[BlockShape.Cube];
				for (int i = 0; i < uvQuadCount; ++i) {
					UVQuadOffsets[i] = _reader.ReadPoint();
				}
				for (int i = 0; i < uvQuadCount; ++i) {
					UVQuadTransforms[i] = (BlockUVQuadTransform)_reader.ReadByte();
				}
			}
		}

		/// <summary>
		/// The clone keeps the source's ParentNodeId. Its children are not cloned.
		/// </summary>
		public override ModelNode Clone(NodeTree<ModelNode> _nodeTree, ushort _uiNewNodeId)
		{
			var clonedNode = new ModelNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name);
			clonedNode.CopyFromNode(this);
			return clonedNode;
		}

		/// <summary>
		/// With Custom mode, existing transforms are always kept. If ComputeUVQuadOffsets returns
		/// null, the previous offsets are also kept.
		/// </summary>
		public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, bool _bResetTransforms)
		{
			UVUnwrapMode = _unwrapMode;
			if (_bResetTransforms && _unwrapMode != BlockUVUnwrapMode.Custom)
			{
				for (int i = 0; i < UVQuadTransforms.Length; ++i)
					UVQuadTransforms[i] = BlockUVQuadTransform.None;
			}
			UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(UVUnwrapMode, _uvBaseOffset, Size) ?? UVQuadOffsets;
		}

		public void CopyFromNode(ModelNode _node)
		{
			Position = _node.Position;
			PivotOffset = _node.PivotOffset;
			Scale = _node.Scale;
			Orientation = _node.Orientation;
			Size = _node.Size;
			UVUnwrapMode = _node.UVUnwrapMode;
			// Copies element by element into this node's own arrays, so the two nodes never share
			// them.
			for (int i = 0; i < BlockLayout.QuadsPerShape[BlockShape.Cube]; ++i)
			{
				UVQuadOffsets[i] = _node.UVQuadOffsets[i];
				UVQuadTransforms[i] = _node.UVQuadTransforms[i];
			}
		}
		/// <summary>
		/// The pivot offset is applied first, then rotation, then position (row-vector order). This
		/// gives the matrix of the block centre relative to the parent's block centre.
		/// </summary>
		public Matrix ComputeLocalMatrix()
		{
			return 
				MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(
				MonoHelpers.MatrixCreateTranslation(PivotOffset),
				MonoHelpers.MatrixCreateFromQuaternion(Orientation)),
				MonoHelpers.MatrixCreateTranslation(Position));
		}
		/// <summary>
		/// Recurses up to the root. A cyclic parent chain would never terminate.
		/// </summary>
		public Matrix ComputeGlobalBlockCenterMatrix()
		{
			Matrix matrix = ComputeLocalMatrix();
			if (ParentNodeId != ushort.MaxValue)
				matrix = MonoHelpers.MatrixMultiply(matrix, this.NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix());
			return matrix;
		}
		/// <summary>
		/// Like the block-centre matrix but without PivotOffset. This gives the anchor frame, still
		/// chained to the parent's block centre.
		/// </summary>
		public Matrix ComputeGlobalAnchorMatrix()
		{
			Matrix matrix = 
				MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateFromQuaternion(Orientation),
				MonoHelpers.MatrixCreateTranslation(Position));
			if (ParentNodeId != ushort.MaxValue)
				matrix = MonoHelpers.MatrixMultiply(matrix, this.NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix());
			return matrix;
		}

		/// <summary>
		/// Scale is discarded. Position is set before orientation, because SetGlobalAnchorPosition
		/// reads only the parent matrices.
		/// </summary>
		public void SetupFromGlobalAnchorMatrix(Matrix _matrix)
		{
			Vector3 scaleUnused;
			Quaternion qOrientation;
			Vector3 vPosition;
			MonoHelpers.MatrixDecompose(_matrix, out scaleUnused, out qOrientation, out vPosition);
			SetGlobalAnchorPosition(vPosition);
			SetGlobalOrientation(qOrientation);
		}

		public Vector3 GetGlobalAnchorPosition()
		{
			return MonoHelpers.MatrixGetTranslation(ComputeGlobalAnchorMatrix());
		}
		public Vector3 GetGlobalBlockCenterPosition()
		{
			return MonoHelpers.MatrixGetTranslation(ComputeGlobalBlockCenterMatrix());
		}
		public void SetGlobalAnchorPosition(Vector3 _vGlobalPosition)
		{
			Matrix invertedParentMatrix = ParentNodeId == ushort.MaxValue ?
				MonoHelpers.MatrixIdentity : 
				MonoHelpers.MatrixInvert(this.NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix());
			// The parent's inverse matrix removes both its rotation and its pivot, so the result
			// is in the parent's local frame.
			Position = MonoHelpers.MatrixGetTranslation(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateTranslation(_vGlobalPosition), invertedParentMatrix));
		}

		public Quaternion GetGlobalOrientation()
		{
			return MonoHelpers.QuaternionMultiply(GetParentGlobalOrientation(), Orientation);
		}
		/// <summary>
		/// Accumulates rotations from the root downward, giving parent-of-parent times parent.
		/// Parent pivots and scales are ignored.
		/// </summary>
		private Quaternion GetParentGlobalOrientation()
		{
			ModelNode current = this;
			Quaternion q = MonoHelpers.QuaternionIdentity;
			while (current.ParentNodeId != ushort.MaxValue)
			{
				current = current.NodeTree.NodesById[current.ParentNodeId];
				q = MonoHelpers.QuaternionMultiply(current.Orientation, q);
			}
			return q;
		}
		public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
		{
			Orientation = MonoHelpers.QuaternionMultiply(MonoHelpers.QuaternionInverse(GetParentGlobalOrientation()), _qGlobalOrientation);
		}

		public void Mirror(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ, bool _bRecursive)
		{
			// Mirror position and orientation:
			// Mirroring along an axis negates the other two components of the orientation quaternion.
			Vector3 globalPosition = GetGlobalAnchorPosition();
			Quaternion globalOrientation = GetGlobalOrientation();
			if (_bMirrorX)
			{
				globalPosition.X = -globalPosition.X;
				globalOrientation.Y = -globalOrientation.Y;
				globalOrientation.Z = -globalOrientation.Z;
				
				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.X = -PivotOffset.X;
				Scale.X = -Scale.X;
			}
			if (_bMirrorY)
			{
				globalPosition.Y = -globalPosition.Y;
				globalOrientation.X = -globalOrientation.X;
				globalOrientation.Z = -globalOrientation.Z;
				
				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.Y = -PivotOffset.Y;
				Scale.Y = -Scale.Y;
			}
			if (_bMirrorZ)
			{
				globalPosition.Z = -globalPosition.Z;
				globalOrientation.Y = -globalOrientation.Y;
				globalOrientation.X = -globalOrientation.X;

				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.Z = -PivotOffset.Z;
				Scale.Z = -Scale.Z;
			}
			// Writing back in global space keeps the mirror about the world origin even for nested
			// nodes.
			SetGlobalAnchorPosition(globalPosition);
			SetGlobalOrientation(globalOrientation);

			// Mirror child nodes:
			if (_bRecursive)
			{
				// Children are mirrored in their local frame. Their parent is now mirrored, so
				// negating their local values gives the same world-space reflection.
				foreach (var child in Children)
					child.MirrorLocal(_bMirrorX, _bMirrorY, _bMirrorZ);
			}
		}
		/// <summary>
		/// Each axis flip inverts handedness. Negating Scale on that axis keeps the box geometry
		/// mirrored rather than only moved.
		/// </summary>
		private void MirrorLocal(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ)
		{
			if (_bMirrorX)
			{
				Position.X = -Position.X;
				Orientation.Y = -Orientation.Y;
				Orientation.Z = -Orientation.Z;
				
				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.X = -PivotOffset.X;
				Scale.X = -Scale.X;
			}
			if (_bMirrorY)
			{
				Position.Y = -Position.Y;
				Orientation.X = -Orientation.X;
				Orientation.Z = -Orientation.Z;
				
				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.Y = -PivotOffset.Y;
				Scale.Y = -Scale.Y;
			}
			if (_bMirrorZ)
			{
				Position.Z = -Position.Z;
				Orientation.Y = -Orientation.Y;
				Orientation.X = -Orientation.X;
				
				// We must also negate the shape elements, to ensure that the shape is mirrored,
				// since the model is mirrored for the previous transformations.
				PivotOffset.Z = -PivotOffset.Z;
				Scale.Z = -Scale.Z;
			}

			foreach(var child in Children)
				child.MirrorLocal(_bMirrorX, _bMirrorY, _bMirrorZ);
		}
	}
}
