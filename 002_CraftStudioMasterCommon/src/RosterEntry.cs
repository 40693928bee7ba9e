namespace CraftStudioMasterCommon
{
	public class RosterEntry
	{
		public RosterEntry()
		{ }

		/// <summary>
		/// Fields are written in a fixed order: id, entry type as a byte, name, status as a byte.
		/// Deserialize reads them back in the same order, so both methods must change together.
		/// </summary>
		public void Serialize(dynamic _writer)
		{
			_writer.Write(Id);
			_writer.Write((byte)EntryType);
			_writer.Write(Name);
			_writer.Write((byte)Status);
		}

		public static RosterEntry Deserialize(dynamic _reader)
		{
			dynamic val1 = _reader.ReadInt64();
			// The enum arrives as the byte written by Serialize and is cast back to its enum here.
			RosterEntryType val2 = (RosterEntryType)_reader.ReadByte();
			dynamic val3 = _reader.ReadString();
			RosterEntryStatus val4 = (RosterEntryStatus)_reader.ReadByte();

			RosterEntry entry = new RosterEntry();
			entry.Id = val1;
			entry.EntryType = val2;
			entry.Name = val3;
			entry.Status = val4;

			return (entry);
		}

		public long Id;

		public RosterEntryType EntryType;

		public string Name;

		public RosterEntryStatus Status;
	}
}
