/*
 * Component that holds a game object's position, scale and orientation and saves and loads them in
 * binary. Loading also accepts older streams that stored orientation as Euler angles. It has no
 * asset references and ignores network messages.
 */
using System.Collections.Generic;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Transform : Component
    {
        /// <summary>
        /// Zero by default, since the constructor sets only Scale and Orientation.
        /// </summary>
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Orientation;

        public Transform()
        {
            // Default scale is 1f, 1f, 1f
            Scale.X = Scale.Y = Scale.Z = 1f;

            // Default orientation is identity
            Orientation.X = Orientation.Y = Orientation.Z = 0f;
            Orientation.W = 1f;
        }
        
        public override Component Clone()
        {
            Transform kCopy = new Transform();
            kCopy.Position = this.Position;
            kCopy.Scale = this.Scale;
            kCopy.Orientation = this.Orientation;

            return kCopy;
        }
        
        public override void Serialize(System.IO.BinaryWriter _writer)
        {
            // The type byte comes first, then the three values in the order Deserialize reads
            // them.
            _writer.Write((byte)GameObjectComponentType.Transform);
            _writer.Write(Position);
            _writer.Write(Scale);
            _writer.Write(Orientation);
        }

        public static Component Deserialize(System.IO.BinaryReader _reader, ushort _uiFormatVersion)
        {
            Transform transform = new Transform();

            transform.Position = _reader.ReadVector3();
            transform.Scale = _reader.ReadVector3();
            if (_uiFormatVersion >= 8)
            {
                transform.Orientation = _reader.ReadQuaternion();
            }
            else
            {
                // Older streams store three Euler angles. They become a rotation matrix by
                // multiplying the X, Y and Z rotations in that order, and that matrix is converted
                // to a quaternion.
                Vector3 vEuler = _reader.ReadVector3();
                Matrix mat = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(vEuler.X),
                    MonoHelpers.MatrixCreateRotationY(vEuler.Y)), MonoHelpers.MatrixCreateRotationZ(vEuler.Z));
                transform.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(mat);
            }

            return transform;
        }
        /// <summary>
        /// Transform refers to no other entries, so there is nothing to remap.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        /// <summary>
        /// Reads nothing from the buffer, so every message leaves the transform unchanged.
        /// </summary>
        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
