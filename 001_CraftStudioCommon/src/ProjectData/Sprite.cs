/*
 * Sprite asset with no data of its own: its serialized form is just its type byte, and loading
 * rebuilds it from the caller's id.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
    public class Sprite : Asset
    {
        public Sprite(UInt16 _uiId)
            : base(_uiId)
        {
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((Byte)ProjectEntryType.Sprite);
        }

        /// <summary>
        /// Throws InvalidDataException if the first byte is not the Sprite type and reads nothing
        /// after it.
        /// </summary>
        public static Sprite Deserialize(UInt16 _uiId, BinaryReader _reader)
        {
            ProjectEntryType vType = (ProjectEntryType)_reader.ReadByte();
            if (vType != ProjectEntryType.Sprite)
            {
                throw new InvalidDataException();
            }

            return new Sprite(_uiId);
        }

        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
        }
    }
}
