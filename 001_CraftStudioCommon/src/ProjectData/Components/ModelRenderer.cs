using CraftStudioCommon.Serialization;
using Lidgren.Network;
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData.Components
{
    /// <summary>
    /// Component of a GameObject defining how to render a 3D model
    /// </summary>
    public class ModelRenderer : Component
    {
        public enum MessageType
        {
            SetModelId = 0,
            SetRevisionId,
            SetOpacity
        }

        /// <summary>
        /// The id of the model's entry in the project models
        /// </summary>
        /// 65535 (0xFFFF) is the invalid Id
        public UInt16 ModelId = ProjectEntry.InvalidEntryId;

        public float Opacity = 1.0f;

        /// <summary>
        /// Clone component
        /// </summary>
        public override Component Clone()
        {
            var clone = new ModelRenderer();
            clone.ModelId = ModelId;
            clone.Opacity = Opacity;

            return clone;
        }

        /// <summary>
        /// Serialize the component
        /// </summary>
        /// <param name="_writer">The output stream writer</param>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)GameObjectComponentType.ModelRenderer);
            _writer.Write(ModelId);
            // The placeholder keeps the byte layout that readers expect between ModelId and
            // Opacity.
            _writer.Write((UInt16)0xFFFF); //Write backward wasted UInt16 ModelRevisionId
            _writer.Write(Opacity);
        }


        /// <summary>
        /// Deserialize a component
        /// </summary>
        /// <param name="_reader">The input stream reader</param>
        /// <param name="_uiFormatVersion">The data format version</param>
        public static new Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            ModelRenderer output = new ModelRenderer();
            
            // Versions below 4 stored no model id, so ModelId stays at the invalid 0xFFFF.
            if (_uiFormatVersion >= 4)
            {
                output.ModelId = _reader.ReadUInt16();
                _reader.ReadUInt16(); // Read backward wasted UInt16 ModelRevisionId
            }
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
            if (!_aEntryMapping.TryGetValue(ModelId, out ModelId))
                ModelId = ProjectEntry.InvalidEntryId;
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
                throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer message");
            }

            // SetRevisionId has no case and is rejected by the default branch.
            switch (msgtype)
            {
                case MessageType.SetModelId:
                    try
                    {
                        ModelId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer SetModelId message");
                    }
                    break;
                case MessageType.SetOpacity:
                    try
                    {
                        Opacity = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer SetOpacity message");
                    }
                    break;
                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer message type");
            }
        }
    }
}
