/*
 * Keeps roster entries in a list with lookups by Id. It serializes them as a count followed by
 * each entry, with an optional presence byte after each one. Both sides must pass the same
 * presence flag, because the stream does not record it.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace CraftStudioMasterCommon
{
    public class Roster
    {
        public readonly List<RosterEntry> Entries = new List<RosterEntry>();
        public readonly Dictionary<long, RosterEntry> EntriesById = new Dictionary<long, RosterEntry>();
        public readonly Dictionary<long, UserPresence> PresencesById = new Dictionary<long, UserPresence>();
        
        public Roster()
        {
        }

        public void Serialize(BinaryWriter _writer, bool _bPresence)
        {
            _writer.Write((UInt32)Entries.Count);
            foreach (RosterEntry entry in Entries)
            {
                entry.Serialize(_writer);

                // Every entry needs a PresencesById value here, or the lookup throws.
                if (_bPresence)
                    _writer.Write((byte)PresencesById[entry.Id]);
            }
        }

        public void Deserialize(BinaryReader _reader, bool _bPresence)
        {
            this.Entries.Clear();
            this.EntriesById.Clear();
            this.PresencesById.Clear();

            UInt32 numEntries = _reader.ReadUInt32();
            for (int i = 0; i < numEntries; ++i)
            {
                RosterEntry entry = RosterEntry.Deserialize(_reader);
                Entries.Add(entry);
                // A duplicate Id replaces the earlier lookup entry, but both copies stay in
                // Entries.
                EntriesById[entry.Id] = entry;

                // Without presence data each entry gets presence value zero.
                PresencesById[entry.Id] = (UserPresence)(!_bPresence ? 0 : _reader.ReadByte());
            }
        }
    }
}
