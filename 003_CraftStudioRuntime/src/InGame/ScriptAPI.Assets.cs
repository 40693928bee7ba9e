/*
 * Exposes asset operations to Lua scripts: loading maps from the game package, reading and writing
 * map blocks, querying tile sets, playing sounds, and reading or setting game object names. Each
 * method that takes _self reads the native object from the Lua table's "inner" field, then
 * disposes that table reference before working on the native object. Map coordinates from Lua are
 * offset by Map.InitialBlockPosition before they reach the map. Sounds take one of two paths: a
 * SoundEffect found in maSoundEffectsByAssetId, or an OggSong built from the asset's raw bytes
 * when the id is a key of maOggSongsByAssetId. Sound instances of either kind are driven through
 * dynamic dispatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioRuntime.InGame.Components;
using NLua;
using NLua.Exceptions;
using Microsoft.Xna.Framework.Audio;
using NuclearWinter.Audio;

namespace CraftStudioRuntime.InGame
{
	internal partial class ScriptAPI
	{
		// Map
		public LuaTable MapLoadFromPackage(string _strAssetFQName, LuaFunction _callback = null)
		{
			ushort usMapId;
			try
			{
				// First throws when no package entry has this name and is also a Map. The catch
				// then calls the callback with no arguments and returns null, so the script gets
				// nil both ways.
				usMapId = GameInstance.Game.GamePackage.AssetFQNames.First(x => x.Value == _strAssetFQName && GameInstance.Game.GamePackage.Assets[x.Key] is Map)
						.Key;
			}
			catch (Exception)
			{
				// Errors raised by the callback are logged and not rethrown, and the callback is
				// disposed whether or not it failed.
				try
				{
					_callback?.Call();
				}
				catch (LuaScriptException _exception)
				{
					Console.Error.WriteLine("Lua error in Map.LoadFromPackage callback");
					Console.Error.WriteLine(_exception.Source + _exception.Message);
				}
				_callback?.Dispose();
				
				return null;
			}

			ProjectEntryType type = Asset.AssetTypeMap[GameInstance.Game.GamePackage.Assets[usMapId].GetType()];

			string strRelativeFilename = Path.Combine("Data", CraftStudioCommon.Runtime.GamePackage.GetPathForAsset(usMapId, type));
			// The map is read from its file under Data and given an id from GetNextAssetId rather
			// than usMapId, so it is a separate Map object from the packaged asset.
			Map _map = (Map)Asset.LoadFromFile(GameInstance.Game.GamePackage.GetNextAssetId(), type, strRelativeFilename);

			LuaTable _mapTable = MakeLuaAsset(_map);
			// The table is registered under the new id, so later lookups of this map's id find
			// this same table.
			LuaAssets[_map.Id] = _mapTable;

			try
			{
				_callback?.Call(_mapTable);
			}
			catch (LuaScriptException _exception)
			{
				Console.Error.WriteLine("Lua error in Map.LoadFromPackage callback");
				Console.Error.WriteLine(_exception.Source + _exception.Message);
			}
			_callback?.Dispose();

			return _mapTable;
		}

		public int MapGetBlockIDAt(LuaTable _self, int _x, int _y, int _z)
		{
			Map _map = (Map)_self["inner"];
			// Only the table reference is disposed; the Map read from it stays usable.
			_self.Dispose();
			
		    // Lua coordinates are relative to Map.InitialBlockPosition, so (0,0,0) in a script
		    // addresses that block.
		    return _map.GetBlockIDAt(Map.InitialBlockPosition + new IntVector3(_x, _y, _z));
		}

		public BlockOrientation MapGetBlockOrientationAt(LuaTable _self, int _x, int _y, int _z)
		{
			Map _map = (Map)_self["inner"];
			_self.Dispose();

		    return _map.GetBlockOrientationAt(Map.InitialBlockPosition + new IntVector3(_x, _y, _z));
		}

		public void MapSetBlockAt(LuaTable _self, int _x, int _y, int _z, byte _uiType, BlockOrientation _orientation = BlockOrientation.None)
		{
			Map _map = (Map)_self["inner"];
			_self.Dispose();

		    IntVector3 _blockPosition = Map.InitialBlockPosition + new IntVector3(_x, _y, _z);
		    _map.SetBlockAt(_blockPosition, _uiType, _orientation);

		    // Floor division keeps negative positions in the right chunk: with X = -1, any chunk
		    // width gives index -1, where integer division would give 0.
		    IntVector3 _iMapChunk = new IntVector3((int)Math.Floor((float)_blockPosition.X / MapChunk.ChunkWidth),
		                                           (int)Math.Floor((float)_blockPosition.Y / MapChunk.ChunkHeight),
		                                           (int)Math.Floor((float)_blockPosition.Z / MapChunk.ChunkDepth));

			// Every component using this map id gets the changed chunk marked dirty; a null list
			// means no component uses it.
			List<Component> _using = GameInstance.GetComponentsUsingAsset(_map.Id);
			if (_using != null)
			{
				foreach (Component _cmp in _using)
				{
					_cmp.MarkMapChunkDirty(_iMapChunk);
				}
			}
		}

		public BlockShape TileSetGetBlockTypeShape(LuaTable _self, int _iBlockType)
		{
			TileSet _tileSet = (TileSet) _self["inner"];
			_self.Dispose();
			// The block type index is not checked here, so an out-of-range value throws from the
			// BlockTypes lookup.
			return _tileSet.BlockTypes[_iBlockType].Shape;
		}

		public int TileSetGetTileSize(LuaTable _self)
		{
			TileSet _tileSet = (TileSet) _self["inner"];
			_self.Dispose();

			return _tileSet.TileSize;
		}
		
		// Sound
		public void SoundPlay(LuaTable _self, float _fVolume = 1.0f, float _fPitch = 0.0f, float _fPan = 0.0f)
		{
			Sound _sound = (Sound) _self["inner"];
			_self.Dispose();

			SoundEffect _effect;
			// If the id is in neither dictionary, nothing plays and no error is raised.
			if (maSoundEffectsByAssetId.TryGetValue(_sound.Id, out _effect))
			{
				_effect.Play(_fVolume, _fPitch, _fPan);
			}
			else if (maOggSongsByAssetId.ContainsKey(_sound.Id))
            {
                // A new OggSong is built from the raw data on each call; only the key of
                // maOggSongsByAssetId is consulted, not its stored value.
                OggSong _song = new OggSong(new MemoryStream(_sound.RawData));
                _song.Volume = _fVolume;
                _song.Pitch = _fPitch;
                _song.Pan = _fPan;
                _song.Play();
            }
		}

		public LuaTable SoundCreateInstance(LuaTable _self)
		{
			Sound _sound = (Sound) _self["inner"];
			_self.Dispose();

			SoundEffect _effect;
			// dynamic lets the SoundInstance methods call Play, Volume, IsLooped and so on for
			// either type without a shared interface.
			dynamic _instanceNative = null; // SoundEffectInstance or OggSong
			if (maSoundEffectsByAssetId.TryGetValue(_sound.Id, out _effect))
			{
				_instanceNative = _effect.CreateInstance();
			}
			else if (maOggSongsByAssetId.ContainsKey(_sound.Id))
			{
				_instanceNative = new OggSong(new MemoryStream(_sound.RawData));
			}

			// Both kinds are wrapped by the constructor registered for SoundEffectInstance. If the
			// id is in neither dictionary, null is passed as the native object.
			return maLuaAssetNews[typeof(SoundEffectInstance)].Call(null, _instanceNative)[0] as LuaTable;
		}

		public void SoundInstancePlay(LuaTable _self)
		{
			// Members are resolved at run time, so an inner value lacking Play fails with a
			// runtime binder exception.
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Play();
		}

		public void SoundInstanceStop(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Stop();
		}

		public void SoundInstancePause(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Pause();
		}

		public void SoundInstanceResume(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Resume();
		}

		public void SoundInstanceSetVolume(LuaTable _self, float _fVolume)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Volume = _fVolume;
		}

		public float SoundInstanceGetVolume(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    return _instanceNative.Volume;
		}

		public void SoundInstanceSetPitch(LuaTable _self, float _fPitch)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Pitch = _fPitch;
		}

		public float SoundInstanceGetPitch(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    return _instanceNative.Pitch;
		}

		public void SoundInstanceSetPan(LuaTable _self, float _fPan)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.Pan = _fPan;
		}

		public float SoundInstanceGetPan(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    return _instanceNative.Pan;
		}

		public void SoundInstanceSetLoop(LuaTable _self, bool _bLoop)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    _instanceNative.IsLooped = _bLoop;
		}

		public bool SoundInstanceGetLoop(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    return _instanceNative.IsLooped;
		}

		public SoundState SoundInstanceGetState(LuaTable _self)
		{
			dynamic _instanceNative /* SoundEffectInstance or OggSong */ = _self["inner"];
			_self.Dispose();
		    return _instanceNative.State;
		}

		// GameObject
		public string GameObjectGetName(LuaTable _self)
		{
			GameObject _object = (GameObject)_self["inner"];
			_self.Dispose();

			return _object.Name;
		}

		public void GameObjectSetName(LuaTable _self, string _strName)
		{
			GameObject _object = (GameObject)_self["inner"];
			_self.Dispose();
            // The check runs after the table is disposed; on a null or empty name the exception
            // leaves the old name unchanged.
            if (string.IsNullOrEmpty(_strName))
                throw new CraftStudioRuntimeException("Cannot set GameObject name to be empty");

			_object.Name = _strName;
		}
	}
}
