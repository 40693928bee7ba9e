/*
 * Renders text with a font asset. Its settings are a font id, the text, an alignment and an
 * opacity. It is serialized after a type byte, and older data without an alignment byte is still
 * read. Single-field updates arrive as a subtype byte followed by a value, and the font id is
 * remapped when asset ids change.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components {
    public class TextRenderer : Component {
        public enum MessageType {
            SetFontId,
            SetText,
            SetAlignment,
            SetOpacity
        }

        /// <summary>
        /// Starts with no font and the text "Text", centred and fully opaque.
        /// </summary>
        public ushort FontId = ProjectEntry.InvalidEntryId;
        public string Text = "Text";
        public TextAlignment Alignment = TextAlignment.Center;
        public float Opacity = 1.0f;

        public TextRenderer() {
        }

        public override Component Clone() {
            TextRenderer result = new TextRenderer();
            result.FontId = FontId;
            result.Text = Text;
            result.Alignment = Alignment;
            result.Opacity = Opacity;

            return result;
        }

        public override void Serialize(BinaryWriter _writer) {
            // Layout is type byte, font id, text, alignment byte, then opacity. Alignment is
            // always written, so data from here must be read with a format version of 12 or later.
            _writer.Write((byte)GameObjectComponentType.TextRenderer);
            _writer.Write(FontId);

            _writer.Write(Text);

            _writer.Write((byte)Alignment);

            _writer.Write(Opacity);
        }

        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion) {
            var result = new TextRenderer();

            result.FontId = _reader.ReadUInt16();

            result.Text = _reader.ReadString();

            // The caller supplies the format version. Below 12 there is no alignment byte, so
            // Alignment keeps its Center default and the next four bytes are read as Opacity.
            if (_uiFormatVersion >= 12) {
                result.Alignment = (TextAlignment)_reader.ReadByte();
            }

            result.Opacity = _reader.ReadSingle();

            return result;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping) {
            // Looks up the current font id before the out argument overwrites it. An id missing
            // from the mapping becomes InvalidEntryId.
            if (!_aEntryMapping.TryGetValue(FontId, out FontId)) {
                FontId = ProjectEntry.InvalidEntryId;
            }
        }

        public override void ApplyMessage(NetBuffer _msg) {
            MessageType type;

            try {
                // The selector byte is cast without a check, so unknown values fall to the default
                // case and throw.
                type = (MessageType)_msg.ReadByte();
            } catch {
                throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer message");
            }

            switch (type) {
            case MessageType.SetFontId:
                try {
                    FontId = _msg.ReadUInt16();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetFontId message");
                }
                break;
            case MessageType.SetText:
                try {
                    // Reads the string in Lidgren's NetBuffer format; its wire form is set by that
                    // library, not by BinaryWriter.
                    Text = _msg.ReadString();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetText message");
                }
                break;
            case MessageType.SetAlignment:
                try {
                    Alignment = (TextAlignment)_msg.ReadByte();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetAlignment message");
                }
                break;
            case MessageType.SetOpacity:
                try {
                    Opacity = _msg.ReadSingle();
                } catch {
                    throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetOpacity message");
                }
                break;
            default:
                throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer message type");
            }
        }
    }
}
