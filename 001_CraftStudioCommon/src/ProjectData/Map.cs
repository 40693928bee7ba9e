/*
 * Voxel map asset made of a tile set id and a sparse dictionary of fixed-size chunks, each holding
 * a block id and an orientation byte per cell. Map converts block coordinates into chunk and local
 * coordinates. It creates chunks on write and returns empty values when reading where no chunk
 * exists. Map.Serialize writes only a small header; chunks are written separately through
 * MapChunks, which writes each MapChunk's deflate-compressed arrays. MapChunk caches that
 * compressed copy and rebuilds it only after a block write marks it dirty. Loading accepts older
 * formats and converts them to the current layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
	public class Map : Asset
	{
        /// <summary>
        /// Version written by Serialize. Deserialize accepts versions from 2 up to this value.
        /// </summary>
        public const ushort CurrentMapFormatVersion = 4;
        /// <summary>
        /// Block placed by CreateDefaultChunk in a new map. With 32-wide chunks, this is the centre
        /// of chunk (0,0,0).
        /// </summary>
        public static IntVector3 InitialBlockPosition = new IntVector3(16, 16, 16);

        /// <summary>
        /// Keyed by chunk coordinates, not block coordinates. Map.Serialize does not write it; it
        /// is persisted through SaveChunksToFile and LoadChunksFromFile, or read when it follows
        /// the header in the stream.
        /// </summary>
        public MapChunks Chunks { get; private set; }
        
		public ushort TileSetId = ProjectEntry.InvalidEntryId;

        public Map(ushort _uiId, bool _bNew, ushort _uiTileSetId = ProjectEntry.InvalidEntryId)
            : base(_uiId)
        {
            Chunks = new MapChunks();

            if (_bNew)
            {
                TileSetId = _uiTileSetId;
                CreateDefaultChunk();
            }
        }

        /// <summary>
        /// Writes only the header (type, format version and tile set id) and no chunk data.
        /// </summary>
        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.Map);
            _writer.Write(CurrentMapFormatVersion);
            _writer.Write(TileSetId);
        }
        
        public static Map Deserialize(ushort _uiId, BinaryReader _reader)
        {
            ProjectEntryType type = (ProjectEntryType)_reader.ReadByte();
            if (type != ProjectEntryType.Map)
            {
                throw new InvalidDataException();
            }

			ushort uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > CurrentMapFormatVersion)
            {
                throw new NotSupportedException();
            }

            Map map = new Map(_uiId, false);
			// Format 1 maps cannot be loaded at all, even though MapChunk can still convert format
			// 1 chunk data.
			if (uiFormatVersion < 2)
            {
                throw new NotSupportedException();
            }
			
			map.TileSetId = _reader.ReadUInt16();
			// Only format 3 carries the extra ushort; formats 2 and 4 go straight from the tile
			// set id to the chunks.
			if (uiFormatVersion == 3)
			{
				// Dead world id.
				_reader.ReadUInt16();
			}
			
			// Read chunks.
			if (_reader.BaseStream.Position < _reader.BaseStream.Length)
			{
				// A chunk read failure is logged and thrown on, as the other load errors are.
				try
				{
                    // Chunk data is optional: it is read only when bytes remain after the header,
                    // so a header-only stream gives a map with no chunks.
                    map.Chunks.Deserialize(_reader);
				}
				catch
				{
					Console.WriteLine("Failed to deserialize chunks from map stream");
					throw;
				}
			}
			
			return map;
		}

        /// <summary>
        /// Example: with mapping {3→9}, TileSetId 3 becomes 9. On a miss, TryGetValue has already
        /// overwritten the field with 0, so InvalidEntryId is restored explicitly.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            if (!_aEntryMapping.TryGetValue(TileSetId, out TileSetId))
            {
                TileSetId = ProjectEntry.InvalidEntryId;
            }
        }

        /// <summary>
        /// Replaces the in-memory chunks with a file written by SaveChunksToFile, because
        /// MapChunks.Deserialize clears the dictionary first.
        /// </summary>
        public void LoadChunksFromFile(string _strFilepath)
        {
            using (FileStream inputStream = File.OpenRead(_strFilepath))
            {
                using (BinaryReader reader = new BinaryReader(inputStream))
                {
                    Chunks.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// File.Create truncates any existing file at the path, so the file holds only the current
        /// chunk set.
        /// </summary>
        public void SaveChunksToFile(string _strFilepath)
        {
            using (FileStream outputStream = File.Create(_strFilepath))
            {
                using (BinaryWriter writer = new BinaryWriter(outputStream))
                {
                    Chunks.Serialize(writer);
                    writer.Flush();
                    outputStream.Flush();
                }
            }
        }

        /// <summary>
        /// Gives a new map one chunk at (0,0,0) holding a single block of type 0.
        /// </summary>
        private void CreateDefaultChunk()
        {
            MapChunk chunk = new MapChunk(true);
            chunk.SetBlockAt(Map.InitialBlockPosition, 0, BlockOrientation.North);

            Chunks[new IntVector3(0, 0, 0)] = chunk;
        }

        /// <summary>
        /// Floor division splits block coordinates into chunk coordinates, so negative values land
        /// in the chunk below. For example, x = -1 gives chunk -1 and local 31, and x = 40 gives
        /// chunk 1 and local 8. A missing chunk is created empty before the write.
        /// </summary>
        public void SetBlockAt(IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation)
        {
            int iChunkX = (int)Math.Floor((float)_blockLocation.X / (float)MapChunk.ChunkWidth);
			int iChunkY = (int)Math.Floor((float)_blockLocation.Y / (float)MapChunk.ChunkHeight);
			int iChunkZ = (int)Math.Floor((float)_blockLocation.Z / (float)MapChunk.ChunkDepth);
			IntVector3 chunkPosition = new IntVector3(iChunkX, iChunkY, iChunkZ);
			
			IntVector3 blockInChunkPosition = _blockLocation - chunkPosition * MapChunk.ChunkSize;
			
			MapChunk chunk;
			if (!Chunks.TryGetValue(chunkPosition, out chunk))
			{
				chunk = new MapChunk(true);
				Chunks[chunkPosition] = chunk;
			}

			chunk.SetBlockAt(blockInChunkPosition, _uiBlockType, _orientation);
        }

        /// <summary>
        /// Fills the inclusive box between two corners, which may be given in any order; the first
        /// two statements turn them into min and max corners.
        /// </summary>
        public void SetBlockCuboidAt(IntVector3 _blockStartLocation, IntVector3 _blockEndLocation, byte _uiBlockType, BlockOrientation _orientation)
        {
            IntVector3 blockStartLocation = new IntVector3(Math.Min(_blockStartLocation.X, _blockEndLocation.X),
                Math.Min(_blockStartLocation.Y, _blockEndLocation.Y), Math.Min(_blockStartLocation.Z, _blockEndLocation.Z));
            IntVector3 blockEndLocation = new IntVector3(Math.Max(_blockStartLocation.X, _blockEndLocation.X),
                Math.Max(_blockStartLocation.Y, _blockEndLocation.Y), Math.Max(_blockStartLocation.Z, _blockEndLocation.Z));

            IntVector3? lastChunkPosition = null;
            MapChunk currentChunk = null;
            for (int iZ = blockStartLocation.Z; iZ <= blockEndLocation.Z; ++iZ)
            {
                for (int iY = blockStartLocation.Y; iY <= blockEndLocation.Y; ++iY)
                {
                    for (int iX = blockStartLocation.X; iX <= blockEndLocation.X; ++iX)
                    {
                        int iChunkX = (int)Math.Floor((float)iX / (float)MapChunk.ChunkWidth);
			            int iChunkY = (int)Math.Floor((float)iY / (float)MapChunk.ChunkHeight);
			            int iChunkZ = (int)Math.Floor((float)iZ / (float)MapChunk.ChunkDepth);
			            IntVector3 chunkPosition = new IntVector3(iChunkX, iChunkY, iChunkZ);

                        // Consecutive blocks along X usually share a chunk, so the dictionary
                        // lookup runs only when the chunk coordinates change. Example: X from 30
                        // to 33 writes locals 30 and 31 in chunk 0, then fetches or creates chunk
                        // 1 for locals 0 and 1.
                        if (!lastChunkPosition.HasValue || chunkPosition != lastChunkPosition.Value)
                        {
                            lastChunkPosition = chunkPosition;
			                
			                if (!Chunks.TryGetValue(chunkPosition, out currentChunk))
			                {
				                currentChunk = new MapChunk(true);
				                Chunks[chunkPosition] = currentChunk;
			                }
                        }
			
                        currentChunk.SetBlockAt(iX - chunkPosition.X * MapChunk.ChunkSize.X, iY - chunkPosition.Y * MapChunk.ChunkSize.Y,
                            iZ - chunkPosition.Z * MapChunk.ChunkSize.Z, _uiBlockType, _orientation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0xFF when no chunk exists there; this is the same value empty chunks are filled
        /// with.
        /// </summary>
        public byte GetBlockIDAt(IntVector3 _blockLocation)
        {
            int iChunkX = (int)Math.Floor((float)_blockLocation.X / (float)MapChunk.ChunkWidth);
			int iChunkY = (int)Math.Floor((float)_blockLocation.Y / (float)MapChunk.ChunkHeight);
			int iChunkZ = (int)Math.Floor((float)_blockLocation.Z / (float)MapChunk.ChunkDepth);
			IntVector3 chunkPosition = new IntVector3(iChunkX, iChunkY, iChunkZ);
			
			IntVector3 blockInChunkPosition = _blockLocation - chunkPosition * MapChunk.ChunkSize;
			
			MapChunk chunk;
			if (!Chunks.TryGetValue(chunkPosition, out chunk))
			{
				return 0xFF;
			}
			
			return chunk.GetBlockIDAt(blockInChunkPosition);
        }

        /// <summary>
        /// Returns North when no chunk exists there, without creating one.
        /// </summary>
        public BlockOrientation GetBlockOrientationAt(IntVector3 _blockLocation)
        {
            int iChunkX = (int)Math.Floor((float)_blockLocation.X / (float)MapChunk.ChunkWidth);
			int iChunkY = (int)Math.Floor((float)_blockLocation.Y / (float)MapChunk.ChunkHeight);
			int iChunkZ = (int)Math.Floor((float)_blockLocation.Z / (float)MapChunk.ChunkDepth);
			IntVector3 chunkPosition = new IntVector3(iChunkX, iChunkY, iChunkZ);
			
			IntVector3 blockInChunkPosition = _blockLocation - chunkPosition * MapChunk.ChunkSize;
			
			MapChunk chunk;
			if (!Chunks.TryGetValue(chunkPosition, out chunk))
			{
				return BlockOrientation.North;
			}
			
			return chunk.GetBlockOrientationAt(blockInChunkPosition);
        }
	}
	
	/// <summary>
	/// Holds 32×32×32 blocks as two flat arrays indexed z*W*H + y*W + x. It also keeps a lazily
	/// built, deflate-compressed copy of both arrays for serialization.
	/// </summary>
	public class MapChunk
	{
        public static ushort ChunkWidth = 32;
        public static ushort ChunkHeight = 32;
        public static ushort ChunkDepth = 32;
        public static IntVector3 ChunkSize = new IntVector3(ChunkWidth, ChunkHeight, ChunkDepth);
        public static Vector3 ChunkSizeVector = ChunkSize.ToVector3();

		/// <summary>
		/// Cached compressed form, valid only while mbIsChunkDataDirty is false.
		/// </summary>
		private byte[] mCompressedChunkData;
		public byte[] BlockIDs;
        public byte[] BlockOrientations;

        /// <summary>
        /// Starts true so the first read of CompressedChunkData builds the cache. Every block write
        /// sets it, and it is cleared when the cache is rebuilt or assigned.
        /// </summary>
        private bool mbIsChunkDataDirty = true;

        public byte[] CompressedChunkData
        {
            get
            {
                if (mbIsChunkDataDirty)
                {
                    UpdateCompressedChunkData();
                }

                return mCompressedChunkData;
            }
            private set
            {
                mCompressedChunkData = value;
                mbIsChunkDataDirty = false;
            }
        }

		/// <summary>
		/// With _bCreateEmpty, every block id is 0xFF (empty) and every orientation byte is 0.
		/// Otherwise both arrays stay null until SetupFromCompressedData fills them.
		/// </summary>
		public MapChunk(bool _bCreateEmpty)
        {
            if (_bCreateEmpty)
            {
                BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                for (int i = 0; i < BlockIDs.Length; ++i)
                {
                    BlockIDs[i] = 0xFF;
                }
                BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
            }
        }
        
        private void UpdateCompressedChunkData()
        {
            using (MemoryStream memStream = new MemoryStream(1024))
            {
                // leaveOpen keeps memStream usable after the DeflateStream is disposed. Disposing
                // it is what writes the final compressed bytes, so the length is taken only after
                // the inner using ends. The layout is all block ids, then all orientations.
                using (DeflateStream cs = new DeflateStream(memStream, CompressionMode.Compress, true))
                {
                    cs.Write(BlockIDs, 0, BlockIDs.Length);
                    cs.Write(BlockOrientations, 0, BlockOrientations.Length);
                }
                
                CompressedChunkData = new byte[(int)memStream.Length];
                memStream.Position = 0;
                memStream.Read(CompressedChunkData, 0, (int)memStream.Length);
            }

            mbIsChunkDataDirty = false;
        }
        
        /// <summary>
        /// Assigning CompressedChunkData keeps the given bytes as the cache and marks it clean.
        /// Format 1 re-marks it dirty during conversion, so the cache is rebuilt in the current
        /// layout.
        /// </summary>
        public void SetupFromCompressedData(byte[] _compressedData, ushort _uiFormatVersion)
        {
            CompressedChunkData = _compressedData;
            
            using (MemoryStream memStream = new MemoryStream(ChunkWidth * ChunkHeight * ChunkDepth))
            using (MemoryStream inputStream = new MemoryStream(CompressedChunkData))
            using (DeflateStream cs = new DeflateStream(inputStream, CompressionMode.Decompress))
            {
                // Output is capped at two full arrays (2 × 32768 = 65536 bytes), and nothing
                // beyond that is decompressed. If the data is shorter, the unfilled tail of each
                // array stays zero.
                int iMaxDecompressedLength = 2 * ChunkWidth * ChunkHeight * ChunkDepth;
                byte[] copyBuffer = new byte[4096];
                int iRead;
                while (memStream.Length < iMaxDecompressedLength
                    && (iRead = cs.Read(copyBuffer, 0, (int)Math.Min(copyBuffer.Length, iMaxDecompressedLength - memStream.Length))) > 0)
                {
                    memStream.Write(copyBuffer, 0, iRead);
                }
                
                BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                memStream.Position = 0;
                memStream.Read(BlockIDs, 0, BlockIDs.Length);
                // Format 1 stored ids offset by one: a stored 0 becomes 0xFF (empty), and a stored
                // 5 becomes 4.
                if (_uiFormatVersion == 1)
                {
                    // Convert from 1-index based to 0-index based
                    mbIsChunkDataDirty = true;
                    for (int i = 0; i < BlockIDs.Length; ++i)
                    {
                        if (BlockIDs[i] == 0)
                        {
                            // Unused.
                            BlockIDs[i] = 0xFF;
                        }
                        else
                        {
                            --BlockIDs[i];
                        }
                    }
                }
                
                BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
                // Format 1 has no orientation section, so those chunks keep every orientation byte
                // at zero.
                if (_uiFormatVersion > 1)
                {
                    memStream.Read(BlockOrientations, 0, BlockOrientations.Length);               
                }
            }
        }
        
        public void Serialize(BinaryWriter _writer)
        {
            // Writes a uint length prefix, then the compressed bytes. Reading CompressedChunkData
            // here rebuilds the cache first if blocks changed.
            _writer.Write((uint)CompressedChunkData.LongLength);
            _writer.Write(CompressedChunkData);
        }

        public static MapChunk Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            MapChunk chunk = new MapChunk(false);
            uint uiCompressedChunkSize = _reader.ReadUInt32();
            // Rejects sizes too large to pass to ReadBytes as an int. On seekable streams it also
            // rejects sizes larger than the bytes remaining.
            if (uiCompressedChunkSize > int.MaxValue
                || (_reader.BaseStream.CanSeek && uiCompressedChunkSize > _reader.BaseStream.Length - _reader.BaseStream.Position))
            {
                throw new InvalidDataException();
            }
            chunk.SetupFromCompressedData(_reader.ReadBytes((int)uiCompressedChunkSize), _uiFormatVersion);
            return chunk;
        }

        public bool IsInBounds(IntVector3 _position)
        {
            return IsInBounds(_position.X, _position.Y, _position.Z);
        }

        public bool IsInBounds(int _iX, int _iY, int _iZ)
        {
            return 0 <= _iX && _iX < ChunkWidth && 0 <= _iY && _iY < ChunkHeight && 0 <= _iZ && _iZ < ChunkDepth;
        }
        
        public void SetBlockAt(IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation)
        {
            SetBlockAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z, _uiBlockType, _orientation);
        }
            
        /// <summary>
        /// Out-of-range coordinates are ignored without error. Index example: (1,2,3) maps to
        /// 3*1024 + 2*32 + 1 = 3137 in both arrays.
        /// </summary>
        public void SetBlockAt(int _iX, int _iY, int _iZ, byte _uiBlockType, BlockOrientation _orientation)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return;
            }
            
            BlockIDs[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX] = _uiBlockType;
            BlockOrientations[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX] = (byte)_orientation;
            mbIsChunkDataDirty = true;
        }

        public byte GetBlockIDAt(IntVector3 _blockLocation)
        {
            return GetBlockIDAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
        }

        /// <summary>
        /// Out-of-range coordinates read as 0xFF, the empty id.
        /// </summary>
        public byte GetBlockIDAt(int _iX, int _iY, int _iZ)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return 0xFF;
            }
            
            return BlockIDs[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX];
        }
        
        public BlockOrientation GetBlockOrientationAt(IntVector3 _blockLocation)
        {
            return GetBlockOrientationAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
        }

        public BlockOrientation GetBlockOrientationAt(int _iX, int _iY, int _iZ)
        {
            if (!IsInBounds(_iX, _iY, _iZ))
            {
                return BlockOrientation.North;
            }
            
            return (BlockOrientation)BlockOrientations[_iZ * ChunkWidth * ChunkHeight + _iY * ChunkWidth + _iX];
        }
	}

    /// <summary>
    /// Chunks keyed by chunk coordinates; the chunk at key k covers blocks k*32 to k*32+31 on each
    /// axis.
    /// </summary>
    public class MapChunks : Dictionary<IntVector3, MapChunk>
    {
        public const ushort CurrentChunkFormatVersion = 2;

        public MapChunks()
            : base()
        {
        }

        /// <summary>
        /// Layout: chunk format version, chunk count, then each key followed by that chunk's
        /// length-prefixed compressed data.
        /// </summary>
        public void Serialize(BinaryWriter _writer)
        {
            _writer.Write(CurrentChunkFormatVersion);
            _writer.Write((uint)Count);
            foreach (KeyValuePair<IntVector3, MapChunk> kvp in this)
            {
                _writer.Write(kvp.Key);
                kvp.Value.Serialize(_writer);
            }
        }

        public void Deserialize(BinaryReader _reader)
        {
            // Clears first so the result holds only the stream's chunks. The version read here is
            // passed to every chunk, and a repeated position overwrites the earlier chunk.
            Clear();

            ushort uiFormatVersion = _reader.ReadUInt16();
            uint uiNumChunks = _reader.ReadUInt32();
            for (uint i = 0; i < uiNumChunks; ++i)
            {
                IntVector3 chunkPosition = _reader.ReadIntVector3();
                this[chunkPosition] = MapChunk.Deserialize(_reader, uiFormatVersion);
            }
        }
    }
}
