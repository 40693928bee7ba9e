using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;
using Microsoft.Xna.Framework.Graphics;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Component of a GameObject defining how to render a map
    /// </summary>
    public class MapRenderer : Component
    {
        public enum MessageType
        {
            SetMapId = 0,
            SetRevisionId,
            SetOpacity
        }

        /// <summary>
        /// The id of the map's entry in the project levels
        /// </summary>
        /// 65535 (0xFFFF) is the invalid Id
        public UInt16 MapId = ProjectEntry.InvalidEntryId;

        public float Opacity = 1.0f;

        /// <summary>
        /// Clone component
        /// </summary>
        public override Component Clone()
        {
            var clone = new MapRenderer();
            clone.MapId = MapId;
            clone.Opacity = Opacity;

            return clone;
        }

        /// <summary>
        /// Serialize the component
        /// </summary>
        /// <param name="_writer">The output stream writer</param>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)GameObjectComponentType.MapRenderer);
            _writer.Write(MapId);
            // The placeholder keeps the byte layout that readers expect between MapId and Opacity.
            _writer.Write((UInt16)0xFFFF); // Write backward wasted UInt16 MapRevisionId
            _writer.Write(Opacity);
        }


        /// <summary>
        /// Deserialize a component
        /// </summary>
        /// <param name="_reader">The input stream reader</param>
        /// <param name="_uiFormatVersion">The data format version</param>
        public static new Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            MapRenderer output = new MapRenderer();

            // Unlike ModelRenderer, MapId is read in every format version.
            output.MapId = _reader.ReadUInt16();
            _reader.ReadUInt16(); // Read backward wasted UInt16 MapRevisionId

            // Opacity exists from version 10 on. Older data keeps 1.0.
            if (_uiFormatVersion >= 10)
            {
                output.Opacity = _reader.ReadSingle();
            }
            return output;
        }

        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
            // TryGetValue sets the id to 0 on a miss, so the invalid id is restored explicitly.
            if (!_aEntryMapping.TryGetValue(MapId, out MapId))
                MapId = ProjectEntry.InvalidEntryId;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType msgtype;
            try
            {
                msgtype = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer message");
            }

            // SetRevisionId has no case and is rejected by the default branch.
            switch (msgtype)
            {
                case MessageType.SetMapId:
                    try
                    {
                        MapId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer SetMapId message");
                    }
                    break;
                case MessageType.SetOpacity:
                    try
                    {
                        Opacity = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer SetOpacity message");
                    }
                    break;
                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer message type");
            }
        }
    }
}
