/*
 * Serializes a hand-built project entry tree and reads it back. The tree has a Map-type folder at
 * the root holding a locked level with one revision, plus a root script and a trashed script. The
 * test itself registers each entry in EntriesById and places it in the root-by-type lists or the
 * trash list. After Deserialize it checks names, parent ids, types, the lock flag, revisions and
 * both id counters. It also checks the three default game controls, which appear although the test
 * never adds any.
 */
using System;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using Xunit;

namespace CraftStudio.Tests.Common
{
	public class ProjectTests
	{
		[Fact]
		public void EntryTreeRoundTrip()
		{
			Project project = new Project(Guid.NewGuid(), true);
			project.Name = "Game";
			// Root entries take ushort.MaxValue as their parent id here, while the level takes the
			// folder's id.
			ProjectFolderEntry folder = new ProjectFolderEntry(project.GetNextEntryId(), ushort.MaxValue, "Levels", ProjectEntryType.Map, false);
			ProjectAssetEntry level = new ProjectAssetEntry(project.GetNextEntryId(), folder.Id, "Level 1", ProjectEntryType.Map, true);
			level.Revisions[level.GetNextRevisionID()] = "First";
			folder.Children.Add(level);
			ProjectAssetEntry script = new ProjectAssetEntry(project.GetNextEntryId(), ushort.MaxValue, "Player", ProjectEntryType.Script, false);
			ProjectAssetEntry trashed = new ProjectAssetEntry(project.GetNextEntryId(), ushort.MaxValue, "Old", ProjectEntryType.Script, false);
			trashed.IsTrashed = true;
			foreach (ProjectEntry entry in new ProjectEntry[] { folder, level, script, trashed })
				project.EntriesById[entry.Id] = entry;
			project.RootEntriesByType[ProjectEntryType.Map].Add(folder);
			project.RootEntriesByType[ProjectEntryType.Script].Add(script);
			project.TrashedAssetEntries.Add(trashed);

			MemoryStream stream = new MemoryStream();
			project.Serialize(new BinaryWriter(stream));
			stream.Position = 0;
			// The GUID is passed in separately, as Deserialize takes it as an argument.
			Project back = Project.Deserialize(project.GUID, new BinaryReader(stream));

			Assert.Equal("Game", back.Name);
			Assert.Equal(new[] { "Horizontal", "Vertical", "Fire" }, back.GameControls.Select(c => c.Name));
			Assert.Equal(4, back.EntriesById.Count);
			ProjectFolderEntry folderBack = Assert.IsType<ProjectFolderEntry>(back.RootEntriesByType[ProjectEntryType.Map].Single());
			Assert.Equal("Levels", folderBack.Name);
			ProjectAssetEntry levelBack = Assert.IsType<ProjectAssetEntry>(folderBack.Children.Single());
			Assert.Equal(("Level 1", folder.Id, ProjectEntryType.Map, true), (levelBack.Name, levelBack.ParentId, levelBack.Type, levelBack.IsLocked));
			Assert.Equal("First", levelBack.Revisions[0]);
			// The revision counter read back resumes after the single stored revision, which had
			// id 0.
			Assert.Equal(1, levelBack.GetNextRevisionID());
			Assert.Equal("Player", back.RootEntriesByType[ProjectEntryType.Script].Single().Name);
			Assert.Equal("Old", back.TrashedAssetEntries.Single().Name);
			// Four entry ids were drawn before serializing, so the restored counter continues at
			// 4.
			Assert.Equal(4, back.GetNextEntryId());
		}
	}
}
