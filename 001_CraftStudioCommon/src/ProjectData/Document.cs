/*
 * Project entry holding a text content string plus a state index. It is saved as type byte, format
 * version, state index and content, and loaded back in that order after the type and version are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace CraftStudioCommon.ProjectData
{
	public class Document : Asset
	{
        public const ushort CurrentFormatVersion = 1;

		public string Content;
		public int LatestStateIndex;
        
		public Document(ushort _uiId, bool _bNew)
			: base(_uiId)
		{
			if (_bNew)
			{
				// New documents start with this fixed content; loaded documents take theirs from
				// the stream instead.
				Content = "\0p" + '\u0001';
			}
		}

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Document);
            _writer.Write(CurrentFormatVersion);
            _writer.Write(LatestStateIndex);
            _writer.Write(Content);
        }
		public static Document Deserialize(ushort _uiId, BinaryReader _reader, bool _bKeepTransientState)
		{
            ProjectEntryType type = (ProjectEntryType)_reader.ReadByte();
            if (type != ProjectEntryType.Document)
            {
                throw new InvalidDataException();
            }

			ushort uiFormatVersion = _reader.ReadUInt16();
            // Streams from a newer format are refused; every older or equal version uses the same
            // layout.
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

			Document doc = new Document(_uiId, false);
			doc.LatestStateIndex = _reader.ReadInt32();
			// The stored index survives a load only when the caller asks to keep transient state;
			// otherwise it restarts at 0.
			if (!_bKeepTransientState)
			{
				doc.LatestStateIndex = 0;
			}
			doc.Content = _reader.ReadString();
			return doc;
		}

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // Nothing to do here.
        }
	}
}
