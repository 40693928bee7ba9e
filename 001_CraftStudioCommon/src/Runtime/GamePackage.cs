using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon.Runtime
{
    /// <summary>
    /// The game file the runtime loads. Layout: title, startup scene id, script API version; a
    /// ushort count of controls, each through GameControl.Serialize; a ushort count of assets, each
    /// as id, full name, then an int length and the bytes of the asset's Serialize.
    /// </summary>
    public class GamePackage
    {
        public string Title { get; private set; }
        public ushort StartupSceneId { get; private set; }
        public ushort ScriptAPIVersion { get; private set; }

        public Dictionary<string, GameControl> Controls { get; private set; }
        public Dictionary<ushort, Asset> Assets { get; private set; }
        /// <summary>
        /// Full path of each asset in the project, e.g. "Folder/Name".
        /// </summary>
        public Dictionary<ushort, string> AssetFQNames { get; private set; }
        /// <summary>
        /// Asset ids in the order they were packaged.
        /// </summary>
        public IEnumerable<ushort> OrderedAssetIds { get { return mlOrderedAssetIds; } }

        private List<ushort> mlOrderedAssetIds = new List<ushort>();
        private ushort muiNextAssetId;

        private GamePackage()
        {
            Controls = new Dictionary<string, GameControl>();
            Assets = new Dictionary<ushort, Asset>();
            AssetFQNames = new Dictionary<ushort, string>();
        }

        public static GamePackage LoadFromFile(string _strFilepath)
        {
            GamePackage package = new GamePackage();
            using (FileStream file = File.OpenRead(_strFilepath))
            using (BinaryReader reader = new BinaryReader(file))
            {
                package.Title = reader.ReadString();
                package.StartupSceneId = reader.ReadUInt16();
                package.ScriptAPIVersion = reader.ReadUInt16();

                ushort uiControlCount = reader.ReadUInt16();
                for (int i = 0; i < uiControlCount; i++)
                {
                    GameControl control = GameControl.Deserialize(reader, GameControl.CurrentFormatVersion);
                    package.Controls[control.Name] = control;
                }

                ushort uiAssetCount = reader.ReadUInt16();
                for (int i = 0; i < uiAssetCount; i++)
                {
                    ushort uiId = reader.ReadUInt16();
                    package.AssetFQNames[uiId] = reader.ReadString();
                    // Each asset reads its own bytes, since maps and scenes read to the end of
                    // their stream.
                    package.Assets[uiId] = Asset.Deserialize(uiId, reader.ReadBytes(reader.ReadInt32()), false);
                    package.mlOrderedAssetIds.Add(uiId);
                    if (uiId >= package.muiNextAssetId)
                        package.muiNextAssetId = (ushort)(uiId + 1);
                }
            }
            return package;
        }

        /// <summary>
        /// False when no asset has this id or it is of another type.
        /// </summary>
        public bool TryGetAsset<T>(ushort _uiId, out T _asset) where T : Asset
        {
            Asset asset;
            Assets.TryGetValue(_uiId, out asset);
            _asset = asset as T;
            return _asset != null;
        }

        /// <summary>
        /// An id no packaged asset has, for assets loaded at run time; each call gives a new one.
        /// </summary>
        public ushort GetNextAssetId()
        {
            return muiNextAssetId++;
        }

        /// <summary>
        /// The asset's file under the game's Data folder, e.g. "Maps/3.csmap".
        /// </summary>
        public static string GetPathForAsset(ushort _uiId, ProjectEntryType _type)
        {
            return Path.Combine(Asset.AssetTypeDirectories[_type], _uiId + "." + Asset.AssetTypeExtensions[_type]);
        }
    }
}
