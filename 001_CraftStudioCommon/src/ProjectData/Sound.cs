/*
 * Stores a sound asset as one block of raw bytes. It is serialized as a type byte, a uint32 length
 * and the bytes, and ReplaceRawData swaps the whole block.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioCommon.ProjectData {
    public class Sound : Asset {
        public Sound(ushort _uiId, bool _bNew) : base(_uiId) {
        }

        public byte[] RawData {
            get; private set;
        }

        public override void Serialize(BinaryWriter _writer) {
            _writer.Write((byte)ProjectEntryType.Sound);

            // A null RawData is written as length 0, the same as an empty array.
            if (RawData != null) {
                _writer.Write((uint)RawData.Length);
                _writer.Write(RawData);
            } else {
                _writer.Write((uint)0);
            }
        }

        public static Sound Deserialize(ushort _uiId, BinaryReader _reader) {
            var entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Sound) {
                // A wrong entry type returns null here, while Font.Deserialize throws in the same
                // case.
                return null;
            }

            var result = new Sound(_uiId, false);

            uint rawDataLength = _reader.ReadUInt32();
            // A length of 0 leaves RawData null, so an empty array written out comes back as null.
            if (rawDataLength > 0) {
                result.RawData = _reader.ReadBytes((int)rawDataLength);
            }

            return result;
        }

        public void ReplaceRawData(byte[] _rawData) {
            RawData = _rawData;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping) {
        }
    }
}
