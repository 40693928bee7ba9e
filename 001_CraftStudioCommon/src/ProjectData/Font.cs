/*
 * Stores a bitmap font asset: a base character size, a list of character ranges, each holding
 * start and end offsets per character, and a texture. Serialize writes the current format, and
 * Deserialize reads versions up to CurrentFormatVersion. Older versions get defaults, and counts
 * are checked before arrays are built. GetCharacterInfoAtIndex treats all ranges as one flat list
 * of characters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioCommon.ProjectData {
    public class Font : Asset, ITextureAsset {
        public const ushort CurrentFormatVersion = 3;

        public const ushort DefaultTextureWidth = 256;
        public const ushort DefaultTextureHeight = 256;

        public class CharacterInfo {
            public ushort StartOffset;
            public ushort EndOffset;
        }

        /// <summary>
        /// Covers StartCharacter to EndCharacter inclusive, so 32 to 127 holds 96 infos. The
        /// constructor does not check the order; Deserialize rejects reversed ranges before it gets
        /// here.
        /// </summary>
        public class CharacterRange {
            public CharacterRange(uint _uiStartCharacter, uint _uiEndCharacter) {
                StartCharacter = _uiStartCharacter;
                EndCharacter = _uiEndCharacter;
                CharacterInfos = new CharacterInfo[EndCharacter - StartCharacter + 1];
                for (var ii = 0; ii < CharacterInfos.Length; ii++) {
                    CharacterInfos[ii] = new CharacterInfo();
                }
            }

            public uint StartCharacter { get; private set; }
            public uint EndCharacter { get; private set; }
            public CharacterInfo[] CharacterInfos { get; private set; }
        }

        public ushort BaseCharacterWidth = 16;
        public ushort BaseCharacterHeight = 16;

        public List<CharacterRange> CharacterRanges = new List<CharacterRange>();

        /// <summary>
        /// A new font gets a 256x256 texture and the 32 to 127 range. Deserialize passes false and
        /// fills in both itself.
        /// </summary>
        public Font(ushort _uiId, bool _bNew) : base(_uiId) {
            if (_bNew) {
                Texture = new Texture(DefaultTextureWidth, DefaultTextureHeight);
                CharacterRanges.Add(new CharacterRange(32, 127));
            }
        }

        public Texture Texture { get; set; }

        public override void Serialize(BinaryWriter _writer) {
            _writer.Write((byte)ProjectEntryType.Font);

            _writer.Write(CurrentFormatVersion);

            _writer.Write(BaseCharacterWidth);
            _writer.Write(BaseCharacterHeight);

            // Each range is written as start and end as uint32, followed by two ushorts per
            // character. That makes 4 bytes per character, which is the figure Deserialize checks
            // against.
            _writer.Write((ushort)CharacterRanges.Count);
            foreach (var range in CharacterRanges) {
                _writer.Write(range.StartCharacter);
                _writer.Write(range.EndCharacter);

                foreach (var info in range.CharacterInfos) {
                    _writer.Write(info.StartOffset);
                    _writer.Write(info.EndOffset);
                }
            }

            Texture.Serialize(_writer);
        }

        public static Font Deserialize(ushort _uiId, BinaryReader _reader) {
            var entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Font) {
                throw new InvalidDataException();
            }

            var result = new Font(_uiId, false);

            ushort formatVersion = _reader.ReadUInt16();
            // Older versions are accepted with defaults, but a newer version throws because its
            // layout is unknown.
            if (formatVersion > CurrentFormatVersion) {
                throw new NotSupportedException();
            }

            result.BaseCharacterWidth = _reader.ReadUInt16();
            result.BaseCharacterHeight = _reader.ReadUInt16();
            // Version 1 stores no ranges, so the font gets the default 32 to 127 range with zero
            // offsets.
            if (formatVersion >= 2) {
                var characterRangeCount = _reader.ReadUInt16();
                for (var ii = 0; ii < characterRangeCount; ii++) {
                    var startCharacter = _reader.ReadUInt32();
                    var endCharacter = _reader.ReadUInt32();
                    if (endCharacter < startCharacter) {
                        throw new InvalidDataException();
                    }
                    if (formatVersion >= 3 && _reader.BaseStream.CanSeek) {
                        // Computed as a long so that a full range of 0 to uint.MaxValue counts
                        // 4294967296 characters instead of wrapping to 0 in uint. That count needs
                        // 17179869184 bytes, and the range is rejected before any array is
                        // allocated. The check runs only on seekable streams, because it needs
                        // Length and Position.
                        long characterCount = (long)endCharacter - startCharacter + 1;
                        if (characterCount * 4 > _reader.BaseStream.Length - _reader.BaseStream.Position) {
                            throw new InvalidDataException();
                        }
                    }
                    var characterRange = new CharacterRange(startCharacter, endCharacter);
                    result.CharacterRanges.Add(characterRange);
                    // Version 2 stores ranges without offsets, so every StartOffset and EndOffset
                    // stays 0.
                    if (formatVersion >= 3) {
                        foreach (var characterInfo in characterRange.CharacterInfos) {
                            characterInfo.StartOffset = _reader.ReadUInt16();
                            characterInfo.EndOffset = _reader.ReadUInt16();
                        }
                    }
                }
            } else {
                result.CharacterRanges.Add(new CharacterRange(32, 127));
            }

            // Qualified with ProjectData because inside this class Texture names the property, not
            // the type.
            result.Texture = ProjectData.Texture.Deserialize(_reader);

            return result;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping) {
        }

        /// <summary>
        /// Walks the ranges, adding up their lengths, until the index falls inside one. With ranges
        /// 32 to 127 (96 infos) and 160 to 255 (96 infos), index 100 skips the first range, then
        /// returns info 4 of the second. An index past the total returns null.
        /// </summary>
        public CharacterInfo GetCharacterInfoAtIndex(uint _uiIndex) {
            var currentIndex = (uint)0;
            foreach (var range in CharacterRanges) {
                if (_uiIndex < currentIndex + range.CharacterInfos.Length) {
                    return range.CharacterInfos[_uiIndex - currentIndex];
                }
                currentIndex += (uint)range.CharacterInfos.Length;
            }
            return null;
        }
    }
}
