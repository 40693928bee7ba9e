/*
 * A roster entry record that is written to and read from a binary stream in a fixed field order.
 */
namespace CraftStudioMasterCommon
{
	using System.IO;

	public class RosterEntry
	{
		public RosterEntry()
		{ }

		public void Serialize(BinaryWriter _writer)
		{
			_writer.Write(Id);
			_writer.Write((byte)EntryType);
			_writer.Write(Name);
			_writer.Write((byte)Status);
		}

		/// <summary>
		/// Reads fields in the same order and widths that Serialize writes them: an eight-byte Id,
		/// a type byte, a length-prefixed name and a status byte.
		/// </summary>
		public static RosterEntry Deserialize(BinaryReader _reader)
		{
			RosterEntry entry = new RosterEntry();
			entry.Id = _reader.ReadInt64();
			entry.EntryType = (RosterEntryType)_reader.ReadByte();
			entry.Name = _reader.ReadString();
			entry.Status = (RosterEntryStatus)_reader.ReadByte();

			return entry;
		}

		public long Id;

		public RosterEntryType EntryType;

		public string Name;

		public RosterEntryStatus Status;
	}
}
