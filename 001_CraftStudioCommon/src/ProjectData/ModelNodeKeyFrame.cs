/*
 * Defines the key frames of a model node animation and their binary form, each holding an
 * interpolation mode and a delta for one property: position, orientation, block size, pivot offset
 * or scale. Every subclass calls the base Serialize and Deserialize first, so the stream holds the
 * mode byte followed by the delta. Reads must follow that same order. Only orientation frames
 * branch on the format version.
 */
using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
	public abstract class ModelNodeKeyFrame
	{
		/// <summary>
		/// The mode is stored as a single byte, so its values must fit in a byte to round-trip.
		/// </summary>
		public InterpolationMode InterpolationMode;

		protected ModelNodeKeyFrame()
		{
		}

		public virtual void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)InterpolationMode);
		}
		/// <summary>
		/// _uiFormatVersion is unused here but is passed through so that subclasses can branch on
		/// it.
		/// </summary>
		public virtual void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			InterpolationMode = (InterpolationMode)_reader.ReadByte();
		}
	}

	public class ModelNodePositionKeyFrame : ModelNodeKeyFrame
	{
		public Vector3 Delta;
		
		public ModelNodePositionKeyFrame()
		{
		}
		public ModelNodePositionKeyFrame(Vector3 _vDelta)
			: base()
		{
			Delta = _vDelta;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			base.Serialize(_writer);
			_writer.Write(Delta);
		}
		public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			base.Deserialize(_reader, _uiFormatVersion);
			Delta = _reader.ReadVector3();
		}
	}

	public class ModelNodeOrientationKeyFrame : ModelNodeKeyFrame
	{
		public Quaternion Delta;

		/// <summary>
		/// The default delta is the identity quaternion (W = 1), whereas the other constructors
		/// leave fields zeroed.
		/// </summary>
		public ModelNodeOrientationKeyFrame()
		{
			Delta.X = Delta.Y = Delta.Z = 0f;
			Delta.W = 1.0f;
		}
		public ModelNodeOrientationKeyFrame(Quaternion _qDelta)
		{
			Delta = _qDelta;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			base.Serialize(_writer);
			_writer.Write(Delta);
		}
		public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			base.Deserialize(_reader, _uiFormatVersion);
			// From version 2 onward the delta is stored as a quaternion; before that it is stored
			// as three Euler angles.
			if(_uiFormatVersion >= 2)
			{
				// Version 2 introduces quaternions
				Delta = _reader.ReadQuaternion();
			}
			else
			{
				var angles = _reader.ReadVector3();
				// The angles become rotations about X, Y and Z, multiplied in that order and
				// converted to a quaternion. Normalizing afterwards absorbs floating-point drift
				// from the matrix conversion.
				var matrix = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(angles.X), MonoHelpers.MatrixCreateRotationY(angles.Y)), MonoHelpers.MatrixCreateRotationZ(angles.Z));
				Delta = MonoHelpers.QuaternionCreateFromRotationMatrix(matrix);
				MonoHelpers.NormalizeQuaternion(ref Delta); // in case of numerical imprecisions
			}
		}
	}

	public class ModelNodeBlockSizeKeyFrame : ModelNodeKeyFrame
	{
		public IntVector3 Delta;

		public ModelNodeBlockSizeKeyFrame()
		{
		}
		public ModelNodeBlockSizeKeyFrame(IntVector3 _vDelta)
		{
			Delta = _vDelta;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			base.Serialize(_writer);
			_writer.Write(Delta);
		}
		public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			base.Deserialize(_reader, _uiFormatVersion);
			// Block size deltas are integers. They are read with the IntVector3 reader that pairs
			// with the Write overload used in Serialize.
			Delta = _reader.ReadIntVector3();
		}
	}

	public class ModelNodePivotOffsetKeyFrame : ModelNodeKeyFrame
	{
		public Vector3 Delta;
		
		public ModelNodePivotOffsetKeyFrame()
		{
		}
		public ModelNodePivotOffsetKeyFrame(Vector3 _vDelta)
			: base()
		{
			Delta = _vDelta;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			base.Serialize(_writer);
			_writer.Write(Delta);
		}
		public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			base.Deserialize(_reader, _uiFormatVersion);
			Delta = _reader.ReadVector3();
		}
	}

	public class ModelNodeScaleKeyFrame : ModelNodeKeyFrame
	{
		public Vector3 Delta;
		
		public ModelNodeScaleKeyFrame()
		{
		}
		public ModelNodeScaleKeyFrame(Vector3 _vDelta)
			: base()
		{
			Delta = _vDelta;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			base.Serialize(_writer);
			_writer.Write(Delta);
		}
		public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
		{
			base.Deserialize(_reader, _uiFormatVersion);
			Delta = _reader.ReadVector3();
		}
	}
}
