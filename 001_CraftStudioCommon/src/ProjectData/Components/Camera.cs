/*
 * Holds a scene camera's projection settings and screen viewport as a game object component, and
 * moves them between memory, binary project data and network messages. Serialize writes the type
 * byte and then the fields in the newest layout. Deserialize runs after Component.Deserialize has
 * consumed the component id and type byte, and picks the field order and presence by format
 * version. ApplyMessage overwrites one field per received message and clamps viewport values to
 * 0–1.
 */
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Lidgren.Network.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Component of a GameObject defining how to display the scene
    /// </summary>
    public class Camera : Component
    {
        /// <summary>
        /// Camera projection mode
        /// </summary>
        public enum CameraProjectionMode
        {
            Perspective = 0,
            Orthographic
        }

        /// <summary>
        /// The first byte of every camera network message is one of these values, 0 to 4, and it
        /// selects which field ApplyMessage overwrites.
        /// </summary>
        public enum MessageType
        {
            SetProjectionMode = 0,
            SetFOV,
            SetOrthographicScale,
            SetRenderViewportPosition,
            SetRenderViewportSize
        }

        public CameraProjectionMode ProjectionMode;
        /// <summary>
        /// Vertical FOV
        /// </summary>
        public float FOV = 45.0f;
        public float OrthographicScale = 10.0f;
        public Vector2 RenderViewportPosition;
        public Vector2 RenderViewportSize;

        /// <summary>
        /// The viewport starts at size 1 by 1 and position (0, 0), and these defaults remain when
        /// loading data older than format 9.
        /// </summary>
        public Camera()
        {
            RenderViewportSize.X = 1.0f;
            RenderViewportSize.Y = 1.0f;
        }

        /// <summary>
        /// Every serialized field is copied, but ComponentId is not, so the clone keeps the invalid
        /// id 0xFFFF until one is assigned.
        /// </summary>
        public override Component Clone()
        {
            var clone = new Camera();
            clone.ProjectionMode = ProjectionMode;
            clone.FOV = FOV;
            clone.OrthographicScale = OrthographicScale;

            clone.RenderViewportPosition = RenderViewportPosition;
            clone.RenderViewportSize = RenderViewportSize;

            return clone;
        }

        /// <summary>
        /// Serialize the component
        /// </summary>
        /// <param name="_writer">Output stream writer</param>
        public override void Serialize(BinaryWriter _writer)
        {
            // This order matches the format 9 and later branch of Deserialize. The leading type
            // byte is the one Component.Deserialize reads to choose this class.
            _writer.Write((byte)GameObjectComponentType.Camera);
            _writer.Write((byte)ProjectionMode);
            _writer.Write(FOV);
            _writer.Write(OrthographicScale);

            _writer.Write(RenderViewportPosition);
            _writer.Write(RenderViewportSize);
        }


        /// <summary>
        /// Deserialize a component
        /// </summary>
        /// <param name="_reader">The input stream reader</param>
        /// <param name="_uiFormatVersion">The data format version</param>
        public static new Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            Camera output = new Camera();

            // Format 6 stored FOV before the projection byte and had no orthographic scale.
            // Formats 7 and later put the projection byte first and add the scale, and format 9
            // and later append the two viewport vectors. Formats below 6 read nothing and return
            // the constructor defaults.
            if (_uiFormatVersion == 6)
            {
                output.FOV = _reader.ReadSingle();
                output.ProjectionMode = (CameraProjectionMode)_reader.ReadByte();
            }
            else if(_uiFormatVersion >= 7)
            {
                output.ProjectionMode = (CameraProjectionMode)_reader.ReadByte();
                output.FOV = _reader.ReadSingle();
                output.OrthographicScale = _reader.ReadSingle();
                if( _uiFormatVersion >= 9 )
                {
                    output.RenderViewportPosition = _reader.ReadVector2();
                    output.RenderViewportSize = _reader.ReadVector2();
                }
            }
            return output;
        }

        /// <summary>
        /// No camera field refers to a project entry, so there is nothing to remap.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
            
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgtype;
            // Any exception from reading the type byte is rethrown as
            // GameObjectComponentInvalidMessageException, so callers only handle one exception
            // type.
            try
            {
                msgtype = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid Camera message");
            }
            
            switch (msgtype)
            {
                case MessageType.SetProjectionMode:
                    try
                    {
                        ProjectionMode = (CameraProjectionMode)_msg.ReadByte();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid Camera SetProjectionMode message");
                    }
                    break;
                case MessageType.SetFOV:
                    try
                    {
                        FOV = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid Camera SetFOV message");
                    }
                    break;
                case MessageType.SetOrthographicScale:
                    try
                    {
                        OrthographicScale = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid Camera SetOrthographicScale message");
                    }
                    break;
                case MessageType.SetRenderViewportPosition:
                    try
                    {
                        // The clamp runs after the field is assigned, so out-of-range input is
                        // still applied but limited, for example (1.5, -0.2) becomes (1, 0).
                        RenderViewportPosition = _msg.ReadVector2();
                        RenderViewportPosition.X = MathHelper.Clamp(RenderViewportPosition.X, 0.0f, 1.0f);
                        RenderViewportPosition.Y = MathHelper.Clamp(RenderViewportPosition.Y, 0.0f, 1.0f);
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid Camera SetRenderViewportPosition message");
                    }
                    break;
                case MessageType.SetRenderViewportSize:
                    try
                    {
                        // Size is clamped the same way, so a zero width or height is accepted.
                        RenderViewportSize = _msg.ReadVector2();
                        RenderViewportSize.X = MathHelper.Clamp( RenderViewportSize.X, 0.0f, 1.0f);
                        RenderViewportSize.Y = MathHelper.Clamp(RenderViewportSize.Y, 0.0f, 1.0f);
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid Camera SetRenderViewportSize message");
                    }
                    break;
                // Type bytes 5 to 255 match no MessageType value and end here.
                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid Camera message type");
            }
        }
    }
}
