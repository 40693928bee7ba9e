/*
 * Builds a game folder for tests: GamePackage.dat holds the title, startup scene id, script API
 * version and controls, then each asset's id, path key, byte length and serialized bytes, while
 * every asset is also saved as its own file under Data/. GetBytes supplies the packed bytes, so a
 * map's chunks travel inside the package but sit in a separate "chunks" file on disk.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Runtime;

namespace CraftStudio.Tests.Common
{
	/// <summary>
	/// Test-only writer of the layout GamePackage.LoadFromFile reads, plus each asset's file under
	/// Data/ (maps with their "chunks" file beside them).
	/// </summary>
	public static class GamePackageWriter
	{
		public static void Write(string _strFolder, string _strTitle, ushort _uiStartupSceneId, ushort _uiScriptAPIVersion,
			IList<GameControl> _lControls, IList<KeyValuePair<string, Asset>> _lAssets)
		{
			string strDataFolder = Path.Combine(_strFolder, "Data");
			// Clears any Data folder from an earlier write so stale asset files don't remain.
			if (Directory.Exists(strDataFolder))
				Directory.Delete(strDataFolder, true);

			using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(_strFolder, "GamePackage.dat"))))
			{
				writer.Write(_strTitle);
				writer.Write(_uiStartupSceneId);
				writer.Write(_uiScriptAPIVersion);
				// Counts are cast to ushort, so above 65535 they wrap.
				writer.Write((ushort)_lControls.Count);
				foreach (GameControl control in _lControls)
					control.Serialize(writer);

				writer.Write((ushort)_lAssets.Count);
				foreach (KeyValuePair<string, Asset> entry in _lAssets)
				{
					Asset asset = entry.Value;
					byte[] data = GetBytes(asset);
					writer.Write(asset.Id);
					writer.Write(entry.Key);
					// The length prefix lets a reader take each asset's bytes as one block.
					writer.Write(data.Length);
					writer.Write(data);

					string strPath = Path.Combine(strDataFolder, GamePackage.GetPathForAsset(asset.Id, Asset.AssetTypeMap[asset.GetType()]));
					Directory.CreateDirectory(Path.GetDirectoryName(strPath));
					asset.SaveToFile(strPath);
					(asset as Map)?.SaveChunksToFile(strPath + "chunks");
				}
			}
		}

		/// <summary>
		/// The asset's Serialize output; a map's chunks follow its header in the same stream.
		/// </summary>
		public static byte[] GetBytes(Asset _asset)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				_asset.Serialize(writer);
				(_asset as Map)?.Chunks.Serialize(writer);
				// Flushes so all buffered bytes are in the stream before copying it out.
				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}
