/*
 * Base type for all project asset payloads, with static tables that link each supported entry type
 * to its storage directory, file extension and CLR type. Deserialize turns a ProjectEntryType into
 * a call to the matching subclass's own Deserialize. The input is either a raw byte array whose
 * first byte names the type, or an open reader. LoadFromFile and SaveToFile wrap that binary
 * format around a file on disk, and maps also pull their chunk data from a companion file.
 * Subclasses supply Serialize and the remapping of the entry IDs they reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public abstract class Asset
    {
        public const float GlobalSizeMultiplier = 1/16.0f;
        public const int MaxNodeNameLength = 50;
        /// <summary>
        /// Each of these three tables lists the same ten entry types; an entry type missing from
        /// them has no directory, extension or CLR type here.
        /// </summary>
        public static Dictionary<ProjectEntryType, String> AssetTypeDirectories = new Dictionary<ProjectEntryType, String>
        {
            {ProjectEntryType.Sprite, "Sprites"},
            {ProjectEntryType.Model, "Models"},
            {ProjectEntryType.ModelAnimation, "ModelAnimations"},
            {ProjectEntryType.Map, "Maps"},
            {ProjectEntryType.TileSet, "TileSets"},
            {ProjectEntryType.Scene, "Scenes"},
            {ProjectEntryType.Script, "Scripts"},
            {ProjectEntryType.Document, "Documents"},
            {ProjectEntryType.Sound, "Sounds"},
            {ProjectEntryType.Font, "Fonts"},
        };

        public static Dictionary<ProjectEntryType, String> AssetTypeExtensions = new Dictionary<ProjectEntryType, String>
        {
            {ProjectEntryType.Sprite, "cssprite"},
            {ProjectEntryType.Model, "csmodel"},
            {ProjectEntryType.ModelAnimation, "csmodelanim"},
            {ProjectEntryType.Map, "csmap"},
            {ProjectEntryType.TileSet, "cstileset"},
            {ProjectEntryType.Scene, "csscene"},
            {ProjectEntryType.Script, "csscript"},
            {ProjectEntryType.Document, "csdoc"},
            {ProjectEntryType.Sound, "cssnd"},
            {ProjectEntryType.Font, "csfont"},
        };

        /// <summary>
        /// Lookup from an asset's runtime type to its entry type, keyed by the exact class, so a
        /// further subclass of one of these classes would not be found.
        /// </summary>
        public static Dictionary<Type, ProjectEntryType> AssetTypeMap = new Dictionary<Type, ProjectEntryType>()
        {
            {typeof (Sprite), ProjectEntryType.Sprite},
            {typeof (Model), ProjectEntryType.Model},
            {typeof (ModelAnimation), ProjectEntryType.ModelAnimation},
            {typeof (Map), ProjectEntryType.Map},
            {typeof (TileSet), ProjectEntryType.TileSet},
            {typeof (Scene), ProjectEntryType.Scene},
            {typeof (Script), ProjectEntryType.Script},
            {typeof (Document), ProjectEntryType.Document},
            {typeof (Sound), ProjectEntryType.Sound},
            {typeof (Font), ProjectEntryType.Font},
        };

        /// <summary>
        /// Only call this method on the client
        /// </summary>
        public void SaveToFile(String _strFilepath)
        {
            // File.Create truncates an existing file, so a save fully replaces the previous
            // contents rather than overlaying them.
            using (FileStream file = File.Create(_strFilepath))
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                Serialize(writer);

                // Flushing the writer first moves its buffered bytes into the FileStream, then the
                // stream flush pushes them on to the file before both are disposed.
                writer.Flush();
                file.Flush();
            }
        }

        /// <summary>
        /// Only call this method on the client
        /// </summary>
        public static Asset LoadFromFile(ushort _uiId, ProjectEntryType _entryType, String _strAssetPath)
        {
            Asset asset;

            using (FileStream file = File.OpenRead(_strAssetPath))
            using (var reader = new BinaryReader(file))
            {
                // Passes false for transient state, so Document and Script assets loaded from disk
                // drop it; the other types never receive the flag.
                asset = Asset.Deserialize(_uiId, _entryType, reader, false);
            }

            var map = asset as Map;
            if (map != null)
            {
                // Chunk data lives beside the asset in a file named by appending chunks to the
                // full path, e.g. Level.csmap reads Level.csmapchunks.
                map.LoadChunksFromFile(_strAssetPath + "chunks");
            }

            return asset;
        }

        /// <summary>
        /// Note: Their reference won't be resolved. You will have to call RegisterReference and ResolveReferences
        /// </summary>
        public static Asset Deserialize(ushort _uiId, Byte[] _data, bool _bKeepTransientState = true)
        {
            // The type byte is only peeked here: the MemoryStream starts at offset 0, so this same
            // byte is the first one the per-type Deserialize reads.
            var assetType = (ProjectEntryType)_data[0];

            using (MemoryStream memoryStream = new MemoryStream(_data))
            using (BinaryReader reader = new BinaryReader(memoryStream))
            {
                return Deserialize(_uiId, assetType, reader, _bKeepTransientState);
            }
        }

        /// <summary>
        /// Note: Their reference won't be resolved. You will have to call RegisterReference and ResolveReferences
        /// </summary>
        public static Asset Deserialize(ushort _uiId, ProjectEntryType _entryType, BinaryReader _reader, bool _bKeepTransientState = true)
        {   
            // Only Document and Script receive _bKeepTransientState; any entry type not listed,
            // including values cast from an unknown byte, throws NotSupportedException.
            switch (_entryType) {
                case ProjectEntryType.Sprite:
                    return Sprite.Deserialize(_uiId, _reader);

                case ProjectEntryType.Model:
                    return Model.Deserialize(_uiId, _reader);

                case ProjectEntryType.ModelAnimation:
                    return ModelAnimation.Deserialize(_uiId, _reader);

                case ProjectEntryType.Map:
                    return Map.Deserialize(_uiId, _reader);

                case ProjectEntryType.TileSet:
                    return TileSet.Deserialize(_uiId, _reader);

                case ProjectEntryType.Scene:
                    return Scene.Deserialize(_uiId, _reader);

                case ProjectEntryType.Document:
                    return Document.Deserialize(_uiId, _reader, _bKeepTransientState);

                case ProjectEntryType.Script:
                    return Script.Deserialize(_uiId, _reader, _bKeepTransientState);

                case ProjectEntryType.Sound:
                    return Sound.Deserialize(_uiId, _reader);

                case ProjectEntryType.Font:
                    return Font.Deserialize(_uiId, _reader);
                    
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// You are responsible to redefine the Id references of every node you manage in your asset
        /// </summary>
        public abstract void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping);

        /// <summary>
        /// Must write the layout that the matching subclass Deserialize reads, since SaveToFile
        /// output is read back through LoadFromFile and the switch above.
        /// </summary>
        public abstract void Serialize(BinaryWriter _writer);


        /// <summary>
        /// Id of the project entry, as well as the file name
        /// </summary>
        public ushort Id;

        public Asset(ushort _uiId)
        {
            Id = _uiId;
        }
    }
}
