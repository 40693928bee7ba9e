/*
 * Round-trips the sample game through the package writer and loader. The test builds a SampleGame,
 * writes it to a folder, and Check loads GamePackage.dat from that folder. Check compares the
 * title, script API version, controls, asset order, types and names, and the scene, map, tileset,
 * model, font and script contents against what was built. It then loads the map again through
 * Asset.LoadFromFile under an unused id. The folder is a random temporary one that is deleted
 * afterwards, unless CS_WRITE_SAMPLEGAME is 1; in that case it is the SampleGame folder beside the
 * test project, and it is kept.
 */
using System;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Runtime;
using Xunit;

namespace CraftStudio.Tests.Common
{
	public class GamePackageTests
	{
		/// <summary>
		/// Writes the sample game (into tests/SampleGame when CS_WRITE_SAMPLEGAME=1, so the sample
		/// can be regenerated) and loads it back.
		/// </summary>
		[Fact]
		public void LoadsThePackageTheHelperWrites()
		{
			bool bWriteSample = Environment.GetEnvironmentVariable("CS_WRITE_SAMPLEGAME") == "1";
			string strFolder = bWriteSample ? Path.Combine(FindTestsFolder(), "SampleGame") : Path.Combine(Path.GetTempPath(), "cs-samplegame-" + Guid.NewGuid());
			SampleGame sample = SampleGame.Build();
			sample.Write(strFolder);
			try
			{
				Check(sample, strFolder);
			}
			finally
			{
				// Only the temporary folder is removed, so a regenerated sample stays on disk.
				if (!bWriteSample)
					Directory.Delete(strFolder, true);
			}
		}

		private static void Check(SampleGame sample, string strFolder)
		{
			GamePackage package = GamePackage.LoadFromFile(Path.Combine(strFolder, "GamePackage.dat"));

			Assert.Equal(SampleGame.Title, package.Title);
			Assert.Equal(Project.CurrentScriptAPIVersion, package.ScriptAPIVersion);
			// Keys come back in the order the controls were added in Build, not sorted.
			Assert.Equal(new[] { "Horizontal", "Fire" }, package.Controls.Keys);
			Assert.Equal(GameControl.ControlType.Button, package.Controls["Fire"].Type);
			// The package must keep the order in which Build appended the assets.
			Assert.Equal(sample.Assets.Select(a => a.Value.Id), package.OrderedAssetIds);
			foreach (var entry in sample.Assets)
			{
				Assert.IsType(entry.Value.GetType(), package.Assets[entry.Value.Id]);
				Assert.Equal(entry.Key, package.AssetFQNames[entry.Value.Id]);
			}

			Assert.True(package.TryGetAsset(package.StartupSceneId, out Scene scene));
			Assert.Equal(new[] { "Camera", "Map", "Model", "Label", "Counter" }, scene.NodeTree.RootNodes.Select(n => n.Name));
			Assert.True(package.TryGetAsset(sample.Map.Id, out Map map));
			Assert.Equal(sample.Map.Chunks.Keys.OrderBy(k => k.X), map.Chunks.Keys.OrderBy(k => k.X));
			// This is the West-facing slope that Build placed at 14,16,12.
			Assert.Equal(2, map.GetBlockIDAt(new IntVector3(14, 16, 12)));
			Assert.True(package.TryGetAsset(map.TileSetId, out TileSet tileSet));
			Assert.Equal(BlockShape.Slope, tileSet.BlockTypes[2].Shape);
			Assert.True(package.TryGetAsset(sample.Model.Id, out Model model));
			Assert.Equal(new[] { sample.Animation.Id }, model.Animations);
			Assert.True(package.TryGetAsset(sample.Font.Id, out Font font));
			Assert.Equal(SampleGame.ScriptContent, ((Script)package.Assets[sample.Script.Id]).Content);
			// TryGetAsset fails both when the id holds an asset of another type and when the id is
			// absent.
			Assert.False(package.TryGetAsset(sample.Map.Id, out Model notModel));
			Assert.False(package.TryGetAsset(999, out Scene missing));

			// Map.LoadFromPackage's path: the map's Data file and its chunks, under a fresh id.
			ushort uiNewId = package.GetNextAssetId();
			// GetNextAssetId must return an id no asset uses and advance on each call, so two
			// calls differ.
			Assert.False(package.Assets.ContainsKey(uiNewId));
			Assert.NotEqual(uiNewId, package.GetNextAssetId());
			Map loaded = (Map)Asset.LoadFromFile(uiNewId, ProjectEntryType.Map, Path.Combine(strFolder, "Data", GamePackage.GetPathForAsset(map.Id, ProjectEntryType.Map)));
			Assert.Equal(map.Chunks.Count, loaded.Chunks.Count);
			Assert.Equal(2, loaded.GetBlockIDAt(new IntVector3(14, 16, 12)));
		}

		private static string FindTestsFolder()
		{
			DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
			// Walks up from the build output until it reaches the folder that contains
			// CraftStudio.Tests.
			while (!Directory.Exists(Path.Combine(folder.FullName, "CraftStudio.Tests")))
				folder = folder.Parent;
			return folder.FullName;
		}
	}
}
