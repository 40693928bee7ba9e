/*
 * Holds the physics settings of a game object: a body type and mass, a collider shape with its
 * sizes, asset ids for model, map and tile set colliders, a trigger flag and per-axis freeze
 * flags. Clone copies every field, and Serialize and Deserialize write and read them in one fixed
 * order. ApplyMessage reads a one-byte subtype followed by a payload and changes a single field.
 * UpdateAssetReferences rewrites the three asset ids through an old-to-new id mapping.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Lidgren.Network.Xna;

namespace CraftStudioCommon.ProjectData.Components {
    public class Physics : Component {
        public enum MessageType {
            SetBodyType,
            SetMass,
            SetColliderType,
            SetPrimitiveShape,
            SetBoxSize,
            SetSphereRadius,
            SetCapsuleRadius,
            SetCapsuleHeight,
            SetModelId,
            SetMapId,
            SetTileSetId,
            SetIsTrigger,
            SetFreezePosition,
            SetFreezeRotation
        }

        public enum RigidBodyType {
            Dynamic,
            Static,
            Kinematic,
            CharacterController
        }

        public enum PhysicsColliderType {
            Box,
            Sphere,
            Capsule,
            Model,
            Map
        }

        /// <summary>
        /// A new component is a dynamic box of mass 1 with size one on each axis and no asset
        /// references.
        /// </summary>
        public RigidBodyType BodyType = RigidBodyType.Dynamic;
        public float Mass = 1.0f;

        public PhysicsColliderType ColliderType = PhysicsColliderType.Box;
        public Vector3 BoxSize = Vector3.One;
        public float SphereRadius = 1f;
        public float CapsuleRadius = 1f;
        public float CapsuleHeight = 1f;

        /// <summary>
        /// ModelId, MapId and TileSetId are set by ApplyMessage, written by Serialize and remapped
        /// by UpdateAssetReferences.
        /// </summary>
        public ushort ModelId = ProjectEntry.InvalidEntryId;
        public ushort MapId = ProjectEntry.InvalidEntryId;
        public ushort TileSetId = ProjectEntry.InvalidEntryId;

        public bool IsTrigger = false;

        /// <summary>
        /// Three flags indexed 0 to 2; ApplyMessage addresses them by that index.
        /// </summary>
        public bool[] FreezePosition = new bool[3];
        public bool[] FreezeRotation = new bool[3];

        public float CharacterControllerStepHeight = 0.5f;
        public float CharacterControllerMaxSlope = 45f;


        public Physics() {
        }

        /// <summary>
        /// Copies the freeze flags one element at a time into the clone's own arrays, so changing a
        /// flag on the copy leaves the original alone.
        /// </summary>
        public override Component Clone() {
            Physics result = new Physics();
            result.BodyType = BodyType;
            result.Mass = Mass;

            result.ColliderType = ColliderType;
            result.BoxSize = BoxSize;
            result.SphereRadius = SphereRadius;
            result.CapsuleRadius = CapsuleRadius;
            result.CapsuleHeight = CapsuleHeight;

            result.ModelId = ModelId;
            result.MapId = MapId;
            result.TileSetId = TileSetId;

            result.IsTrigger = IsTrigger;

            result.FreezePosition[0] = FreezePosition[0];
            result.FreezePosition[1] = FreezePosition[1];
            result.FreezePosition[2] = FreezePosition[2];

            result.FreezeRotation[0] = FreezeRotation[0];
            result.FreezeRotation[1] = FreezeRotation[1];
            result.FreezeRotation[2] = FreezeRotation[2];

            result.CharacterControllerStepHeight = CharacterControllerStepHeight;
            result.CharacterControllerMaxSlope = CharacterControllerMaxSlope;

            return result;
        }

        public override void Serialize(BinaryWriter _writer) {
            // Writes the component type byte first. Deserialize starts at BodyType, so whoever
            // dispatches on this byte must read it before calling Deserialize.
            _writer.Write((byte)GameObjectComponentType.Physics);

            // The field order from here must match Deserialize exactly, or every later field is
            // read from the wrong bytes.
            _writer.Write((byte)BodyType);
            _writer.Write(Mass);

            _writer.Write((byte)ColliderType);
            _writer.Write(BoxSize);
            _writer.Write(SphereRadius);
            _writer.Write(CapsuleRadius);
            _writer.Write(CapsuleHeight);

            _writer.Write(ModelId);
            _writer.Write(MapId);
            _writer.Write(TileSetId);

            // Each flag takes one byte, 1 for true and 0 for false.
            _writer.Write((byte)(IsTrigger ? 1 : 0));

            //FreezePosition
            _writer.Write((byte)(FreezePosition[0] ? 1 : 0));
            _writer.Write((byte)(FreezePosition[1] ? 1 : 0));
            _writer.Write((byte)(FreezePosition[2] ? 1 : 0));
            //FreezeRotation         
            _writer.Write((byte)(FreezeRotation[0] ? 1 : 0));
            _writer.Write((byte)(FreezeRotation[1] ? 1 : 0));
            _writer.Write((byte)(FreezeRotation[2] ? 1 : 0));

            _writer.Write(CharacterControllerStepHeight);
            _writer.Write(CharacterControllerMaxSlope);
        }

        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion) {
            var result = new Physics();

            // Reads in the same order Serialize writes, beginning after the type byte.
            result.BodyType = (RigidBodyType)_reader.ReadByte();
            result.Mass = _reader.ReadSingle();

            result.ColliderType = (PhysicsColliderType)_reader.ReadByte();
            result.BoxSize = _reader.ReadVector3();
            result.SphereRadius = _reader.ReadSingle();
            result.CapsuleRadius = _reader.ReadSingle();
            result.CapsuleHeight = _reader.ReadSingle();

            result.ModelId = _reader.ReadUInt16();
            result.MapId = _reader.ReadUInt16();
            result.TileSetId = _reader.ReadUInt16();

            // Any non-zero byte reads as true, not only 1.
            result.IsTrigger = _reader.ReadByte() != 0;

            result.FreezePosition[0] = _reader.ReadByte() != 0;
            result.FreezePosition[1] = _reader.ReadByte() != 0;
            result.FreezePosition[2] = _reader.ReadByte() != 0;

            result.FreezeRotation[0] = _reader.ReadByte() != 0;
            result.FreezeRotation[1] = _reader.ReadByte() != 0;
            result.FreezeRotation[2] = _reader.ReadByte() != 0;

            result.CharacterControllerStepHeight = _reader.ReadSingle();
            result.CharacterControllerMaxSlope = _reader.ReadSingle();

            return result;
        }

        /// <summary>
        /// A reference with no mapping becomes InvalidEntryId.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping) {
            // TryGetValue looks up the current id before its out argument overwrites the field.
            // For a mapping {5 → 9}, ModelId 5 becomes 9, while ModelId 7 gets 0 from the failed
            // lookup and is then set to InvalidEntryId.
            if (!_aEntryMapping.TryGetValue(ModelId, out ModelId)) {
                ModelId = ProjectEntry.InvalidEntryId;
            }
            if (!_aEntryMapping.TryGetValue(MapId, out MapId)) {
                MapId = ProjectEntry.InvalidEntryId;
            }
            if (!_aEntryMapping.TryGetValue(TileSetId, out TileSetId)) {
                TileSetId = ProjectEntry.InvalidEntryId;
            }
        }

        /// <summary>
        /// Applies one field change from a message. The first byte picks the field and the rest is
        /// that field's payload. Every catch block wraps any read failure into
        /// GameObjectComponentInvalidMessageException, so callers only need to handle that one
        /// type.
        /// </summary>
        public override void ApplyMessage(NetBuffer _msg) {
            MessageType type;

            try {
                // Casting does not check the byte, so a value beyond the declared members reaches
                // the default case below.
                type = (MessageType)_msg.ReadByte();
            } catch {
                throw new GameObjectComponentInvalidMessageException("Invalid Physics message");
            }

            switch (type) {
            case MessageType.SetBodyType:
                try {
                    BodyType = (RigidBodyType)_msg.ReadByte();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetBodyType message");
                }
                break;
            case MessageType.SetMass:
                try {
                    // SetMass uses ReadSingle and the size cases use ReadFloat; both read one
                    // 32-bit float.
                    Mass = _msg.ReadSingle();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetMass message");
                }
                break;
            case MessageType.SetColliderType:
                try {
                    ColliderType = (PhysicsColliderType)_msg.ReadByte();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetColliderType message");
                }
                break;
            case MessageType.SetBoxSize:
                try {
                    BoxSize = _msg.ReadVector3();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetBoxSize message");
                }
                break;
            case MessageType.SetSphereRadius:
                try {
                    SphereRadius = _msg.ReadFloat();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetSphereRadius message");
                }
                break;
            case MessageType.SetCapsuleRadius:
                try {
                    CapsuleRadius = _msg.ReadFloat();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetCapsuleRadius message");
                }
                break;
            case MessageType.SetCapsuleHeight:
                try {
                    CapsuleHeight = _msg.ReadFloat();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetCapsuleHeight message");
                }
                break;
            case MessageType.SetModelId:
                try {
                    // Stores the id as received; unlike UpdateAssetReferences, this case does not
                    // look it up.
                    ModelId = _msg.ReadUInt16();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetModelId message");
                }
                break;
            case MessageType.SetMapId:
                try {
                    MapId = _msg.ReadUInt16();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetMapId message");
                }
                break;
            case MessageType.SetIsTrigger:
                try {
                    IsTrigger = _msg.ReadByte() != 0;
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetIsTrigger message");
                }
                break;
            case MessageType.SetTileSetId:
                try {
                    TileSetId = _msg.ReadUInt16();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid Physics SetTileSetId message");
                }
                break;
            case MessageType.SetFreezePosition: {
                    try {
                        // Payload is an axis index byte followed by a flag byte. For example,
                        // bytes 1 and 1 set FreezePosition[1] to true. An index of 3 or more
                        // throws inside the try and is reported as an invalid message.
                        int iCoord = _msg.ReadByte();
                        FreezePosition[iCoord] = _msg.ReadByte() != 0;
                    } catch {
                        throw new GameObjectComponentInvalidMessageException("Invalid Physics SetFreezePosition message");
                    }
                    break;
                }
            case MessageType.SetFreezeRotation: {
                    try {
                        // Same two-byte payload and index handling as SetFreezePosition, applied
                        // to FreezeRotation.
                        int iCoord = _msg.ReadByte();
                        FreezeRotation[iCoord] = _msg.ReadByte() != 0;
                    } catch {
                        throw new GameObjectComponentInvalidMessageException("Invalid Physics SetFreezeRotation message");
                    }
                    break;
                }
            default:
                // Any selector byte with no case here is rejected.
                throw new GameObjectComponentInvalidMessageException("Invalid Physics message type");
            }
        }
    }
}
