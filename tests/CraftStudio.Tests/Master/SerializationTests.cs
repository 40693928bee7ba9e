/*
 * Round-trips Roster and NewsItem through BinaryWriter and BinaryReader on a memory stream.
 * RoundTrip serializes a roster with or without presences and reads it into a new Roster. It
 * requires the reader to end exactly at the stream's end, so bytes written but not read make the
 * test fail.
 */
using System;
using System.IO;
using CraftStudioMasterCommon;
using Xunit;

namespace CraftStudio.Tests.Master
{
	public class SerializationTests
	{
		static Roster RoundTrip(Roster _roster, bool _bPresence)
		{
			MemoryStream stream = new MemoryStream();
			_roster.Serialize(new BinaryWriter(stream), _bPresence);
			stream.Position = 0;

			Roster read = new Roster();
			read.Deserialize(new BinaryReader(stream), _bPresence);
			// A reader that stops early or reads past the end leaves Position unequal to Length.
			Assert.Equal(stream.Length, stream.Position);
			return read;
		}

		[Fact]
		public void RosterRoundTrips()
		{
			Roster roster = new Roster();
			// 5000000000 exceeds Int32.MaxValue, 2147483647, so this entry's id only survives if
			// it is stored as 64 bits.
			roster.Entries.Add(new RosterEntry { Id = 5000000000L, EntryType = RosterEntryType.Friend, Name = "Ann", Status = RosterEntryStatus.Unconfirmed });
			roster.Entries.Add(new RosterEntry { Id = 7, EntryType = RosterEntryType.GroupChat, Name = "Club", Status = RosterEntryStatus.Blocked });
			roster.PresencesById[5000000000L] = UserPresence.Online;
			roster.PresencesById[7] = UserPresence.Offline;

			Roster read = RoundTrip(roster, true);

			Assert.Equal(2, read.Entries.Count);
			for (int i = 0; i < 2; i++)
			{
				RosterEntry expected = roster.Entries[i];
				RosterEntry actual = read.EntriesById[expected.Id];
				// EntriesById must point at the same objects as Entries, and in the same order as
				// they were written.
				Assert.Same(read.Entries[i], actual);
				Assert.Equal(expected.EntryType, actual.EntryType);
				Assert.Equal(expected.Name, actual.Name);
				Assert.Equal(expected.Status, actual.Status);
			}
			Assert.Equal(roster.PresencesById, read.PresencesById);

			// Without presences, every entry reads as offline.
			Assert.All(RoundTrip(roster, false).PresencesById.Values, p => Assert.Equal(UserPresence.Offline, p));
		}

		[Fact]
		public void NewsItemRoundTrips()
		{
			NewsItem item = new NewsItem(3, "Title", "Some content", new DateTime(2012, 6, 30, 14, 5, 0, DateTimeKind.Utc));

			MemoryStream stream = new MemoryStream();
			item.Serialize(new BinaryWriter(stream));
			stream.Position = 0;
			NewsItem read = NewsItem.Deserialize(new BinaryReader(stream));

			Assert.Equal(item.Id, read.Id);
			Assert.Equal(item.Title, read.Title);
			Assert.Equal(item.Content, read.Content);
			Assert.Equal(item.PublishDate, read.PublishDate);
			// DateTime equality compares only ticks, so Kind is checked separately to confirm the
			// UTC marker is kept.
			Assert.Equal(DateTimeKind.Utc, read.PublishDate.Kind);
		}
	}
}
