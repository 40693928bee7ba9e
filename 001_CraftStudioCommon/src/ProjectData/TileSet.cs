/*
 * Texture keeps an image as encoded bytes and a Bitmap that is decoded on first use. Edits set a
 * dirty flag, and the bytes are re-encoded as PNG only when RawData or Serialize needs them.
 * TileSet pairs a texture with a fixed array of 255 block types; each describes a shape, a UV
 * unwrap mode, and per-quad texture offsets and transforms. Serialization writes a type byte, the
 * version, the tile size, the texture and then each block type. Deserialize handles three layouts:
 * version 1 builds default block types from the texture size, version 2 spreads one base offset
 * over all of a block's quads, and later versions read every quad.
 */
using System;
using System.Drawing;
using System.IO;
using CraftStudioCommon.Serialization;
using Point = Microsoft.Xna.Framework.Point;

namespace CraftStudioCommon.ProjectData {


public class Texture {
    #region Constants
    public const ushort MinimumWidth = 16;
    public const ushort MinimumHeight = 16;
    public const ushort MaximumWidth = 2048;
    public const ushort MaximumHeight = 2048;
    #endregion

    #region Class methods
    /// <summary>
    /// Only stores the bytes. Decoding waits until Image is first read.
    /// </summary>
    public Texture(byte[] _rawData) {
        mRawData = _rawData;
    }

    /// <summary>
    /// With no bytes and no image yet, SetSize produces a blank white bitmap of this size.
    /// </summary>
    public Texture(ushort _uiWidth, ushort _uiHeight) {
        SetSize(_uiWidth, _uiHeight);
    }

    public byte[] RawData {
        get {
            // Re-encodes when dirty but leaves the flag set, so each read re-encodes until
            // Serialize clears it.
            if (mbIsDirty) {
                SaveImageToData();
            }
            return mRawData;
        }
    }

    public System.Drawing.Bitmap Image {
        get {
            if (mImage == null) {
                // Decodes lazily from mRawData on first access.
                CreateImageFromData();
            }
            return mImage;
        }
    }

    public void Serialize(BinaryWriter _writer) {
        // Make sure the data is fully saved up to date.
        if (mbIsDirty) {
            SaveImageToData();
            mbIsDirty = false;
        }
        // The length prefix is a uint; Deserialize reads it back and casts it to int for
        // ReadBytes.
        _writer.Write((uint)mRawData.Length);
        _writer.Write(mRawData);
    }

    public static Texture Deserialize(BinaryReader _reader) {
        uint uiByteCount = _reader.ReadUInt32();
        return new Texture(_reader.ReadBytes((int)uiByteCount));
    }

    public void SetPixel(ushort _uiX, ushort _uiY, Color _color) {
        // Goes through Image, which decodes the bytes first if needed.
        Image.SetPixel(_uiX, _uiY, _color);
        mbIsDirty = true;
    }

    public void SetRect(ushort _uiX, ushort _uiY, byte[] _pngData) {
        Graphics gc = Graphics.FromImage(Image);
        using (MemoryStream stream = new MemoryStream(_pngData)) {
            Bitmap newImage = (Bitmap)System.Drawing.Image.FromStream(stream);
            // Sets the same 96 DPI that decoded textures get, so DrawImage places the pasted image
            // at its pixel size instead of scaling it for a DPI mismatch.
            newImage.SetResolution(96, 96);
            gc.DrawImage(newImage, _uiX, _uiY);
            newImage.Dispose();
        }
        gc.Dispose();
        mbIsDirty = true;
    }

    // Resizes the image without resampling: existing data keeps its spot, new space is filled with white.
    public void SetSize(ushort _uiWidth, ushort _uiHeight) {
        Bitmap newImage = new Bitmap(_uiWidth, _uiHeight);
        // If only bytes exist, decode them now so the old content is copied into the resized
        // bitmap.
        if (mRawData != null && mImage == null) {
            // Make sure the current image is up to date if it wasn't.
            CreateImageFromData();
        }
        Graphics gc = Graphics.FromImage(newImage);
        if (mImage == null) {
            gc.Clear(Color.White);
            gc.Dispose();
        } else {
            // SourceCopy writes source pixels, alpha included, as they are, instead of blending
            // them over the new bitmap.
            gc.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            gc.DrawImage(mImage, 0, 0);
            SolidBrush brush = new SolidBrush(Color.White);
            if (newImage.Width > mImage.Width) {
                // For example, 32x16 grown to 64x32 fills the right strip (32,0,32,32) here and
                // the bottom strip (0,16,64,16) below. Shrinking just crops from the top-left.
                gc.FillRectangle(brush, new Rectangle(mImage.Width, 0, (newImage.Width - mImage.Width), newImage.Height));
            }
            if (newImage.Height > mImage.Height) {
                gc.FillRectangle(brush, new Rectangle(0, mImage.Height, newImage.Width, (newImage.Height - mImage.Height)));
            }
            brush.Dispose();
            mImage.Dispose();
        }
        gc.Dispose();
        mImage = newImage;
        mbIsDirty = true;
    }

    private void CreateImageFromData() {
        MemoryStream stream = new MemoryStream(mRawData);
        mImage = (Bitmap)Bitmap.FromStream(stream);
        // 96 DPI keeps DrawImage calls on this bitmap from scaling by the file's stored
        // resolution.
        mImage.SetResolution(96, 96);
        // The stream is left open: GDI+ reads from it for the bitmap's whole lifetime.
    }

    private void SaveImageToData() {
        // Capacity starts at the old byte length, or 1024 when there was none.
        MemoryStream stream = new MemoryStream((mRawData != null) ? mRawData.Length : 1024);
        Image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        mRawData = stream.ToArray();
        stream.Dispose();
    }
    #endregion

    #region Members
    private byte[] mRawData;
    private bool mbIsDirty = false;
    private System.Drawing.Bitmap mImage = null;
    #endregion
}


public class TileSet : Asset, ITextureAsset {
    #region Class methods
    /// <summary>
    /// The array always has 255 entries. Only a new tile set gets a texture 16 tiles wide and 16
    /// high (256x256 at the default tile size) plus default blocks; Deserialize fills both
    /// otherwise.
    /// </summary>
    public TileSet(ushort _uiId, bool _bNew, ushort _uiTileSize = DefaultTileSize) : base(_uiId) {
        TileSize = _uiTileSize;
        BlockTypes = new BlockType[255];
        if (_bNew) {
            Texture = new Texture((ushort)(TileSize * DefaultTileSetWidthMultiplier), (ushort)(TileSize * DefaultTileSetHeightMultiplier));
            SetupDefaultBlockTypes();
        }
    }

    public Texture Texture { get; set; }

    /// <summary>
    /// Needs Texture to be set already. Each block i starts at linear offset i*TileSize, which
    /// wraps at the image width.
    /// </summary>
    public void SetupDefaultBlockTypes() {
        for (int iBlockTypeIndex = 0; iBlockTypeIndex < BlockTypes.Length; ++iBlockTypeIndex) {
            int iStartX = (iBlockTypeIndex * TileSize) % Texture.Image.Width;
            // With TileSize 16 and width 256, block 17 gives offset 272, so x = 272 % 256 = 16 and
            // y = (272 / 256) * 16 = 16.
            int iStartY = ((iBlockTypeIndex * TileSize) / Texture.Image.Width) * TileSize;
            Point blockStart = new Point(iStartX, iStartY);
            // All six faces share the same start point, and the transforms are left at the enum's
            // zero value.
            BlockTypes[iBlockTypeIndex] = new BlockType(BlockShape.Cube, BlockUVUnwrapMode.Collapsed, new Point[] { blockStart, blockStart, blockStart, blockStart, blockStart, blockStart }, new BlockUVQuadTransform[6]);
        }
    }

    public override void Serialize(BinaryWriter _writer) {
        _writer.Write((byte)ProjectEntryType.TileSet);
        _writer.Write(CurrentFormatVersion);
        _writer.Write(TileSize);
        Texture.Serialize(_writer);
        // No per-block quad count is written; the reader takes it from BlockLayout.QuadsPerShape,
        // so each block's arrays must match that count for its shape.
        for (ushort uiBlockTypeIndex = 0; uiBlockTypeIndex < BlockTypes.Length; ++uiBlockTypeIndex) {
            BlockType type = BlockTypes[uiBlockTypeIndex];
            _writer.Write((byte)type.Shape);
            _writer.Write((byte)type.UVUnwrapMode);
            foreach (Point offset in type.UVQuadOffsets) {
                _writer.Write(offset);
            }
            foreach (BlockUVQuadTransform transform in type.UVQuadTransforms) {
                _writer.Write((byte)transform);
            }
        }
    }

    public static TileSet Deserialize(ushort _uiId, BinaryReader _reader) {
        ProjectEntryType type = (ProjectEntryType)_reader.ReadByte();
        if (type != ProjectEntryType.TileSet) {
            throw new InvalidDataException();
        }
        ushort uiFormatVersion = _reader.ReadUInt16();
        if (uiFormatVersion > CurrentFormatVersion) {
            throw new NotSupportedException();
        }
        // Built with _bNew false, so no default texture or blocks are made before the stored ones
        // are read.
        TileSet set = new TileSet(_uiId, false, _reader.ReadUInt16());
        set.Texture = ProjectData.Texture.Deserialize(_reader);
        // Version 1 stores no block data, so defaults are built from the texture just loaded.
        if (uiFormatVersion == 1) {
            set.SetupDefaultBlockTypes();
        } else if (uiFormatVersion == 2) {
            for (int iBlockTypeIndex = 0; iBlockTypeIndex < set.BlockTypes.Length; ++iBlockTypeIndex) {
                BlockShape shape = (BlockShape)_reader.ReadByte();
                Point uvBaseOffset = _reader.ReadPoint();

                int iTransformCount = BlockLayout.QuadsPerShape[shape];
                Point[] uvQuadOffsets = new Point[iTransformCount];
                BlockUVQuadTransform[] uvTransforms = new BlockUVQuadTransform[iTransformCount];
                for (int i = 0; i < uvQuadOffsets.Length; ++i) {
                    uvQuadOffsets[i] = uvBaseOffset;
                    uvTransforms[i] = BlockUVQuadTransform.None;
                }
                set.BlockTypes[iBlockTypeIndex] = new BlockType(shape, BlockUVUnwrapMode.Collapsed, uvQuadOffsets, uvTransforms);
            }
        } else {
            for (int iBlockTypeIndex = 0; iBlockTypeIndex < set.BlockTypes.Length; ++iBlockTypeIndex) {
                BlockShape shape = (BlockShape)_reader.ReadByte();
                BlockUVUnwrapMode uvUnwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();

                int iTransformCount = BlockLayout.QuadsPerShape[shape];
                Point[] uvQuadOffsets = new Point[iTransformCount];
                for (int i = 0; i < uvQuadOffsets.Length; ++i) {
                    uvQuadOffsets[i] = _reader.ReadPoint();
                }
                BlockUVQuadTransform[] uvQuadTransforms = new BlockUVQuadTransform[iTransformCount];
                for (int i = 0; i < uvQuadTransforms.Length; ++i) {
                    uvQuadTransforms[i] = (BlockUVQuadTransform)_reader.ReadByte();
                }
                set.BlockTypes[iBlockTypeIndex] = new BlockType(shape, uvUnwrapMode, uvQuadOffsets, uvQuadTransforms);
            }
        }
        return set;
    }

    /// <summary>
    /// Nothing is remapped for tile sets.
    /// </summary>
    public override void UpdateAssetReferences(System.Collections.Generic.Dictionary<ushort, ushort> _aEntryMapping) {
    }

    public void SetTexelRect(Microsoft.Xna.Framework.Rectangle _rect, Color _color) {
        // Bottom and right edges are exclusive. Each SetPixel marks the texture dirty.
        for (ushort uiY = (ushort)_rect.Y; uiY < _rect.Y + _rect.Height; ++uiY) {
            for (ushort uiX = (ushort)_rect.X; uiX < _rect.X + _rect.Width; ++uiX) {
                Texture.SetPixel(uiX, uiY, _color);
            }
        }
    }
    #endregion

    #region Constants
    public const ushort CurrentFormatVersion = 3;

    public const ushort DefaultTileSetWidthMultiplier = 16;
    public const ushort DefaultTileSetHeightMultiplier = 16;

    public const ushort MinimumTileSize = 1;
    public const ushort DefaultTileSize = 16;
    public const ushort MaximumTileSize = 128;
    #endregion

    #region Members
    /// <summary>
    /// Size of one tile in texels, used to find block positions in the texture.
    /// </summary>
    public ushort TileSize;

    public BlockType[] BlockTypes;
    #endregion
}


/// <summary>
/// Describes the way a block type behaves.
/// </summary>
public class BlockType {
    #region Class methods
    /// <summary>
    /// The arrays are kept as given, not copied.
    /// </summary>
    public BlockType(BlockShape _shape, BlockUVUnwrapMode _uvUnwrapMode, Point[] _uvQuadOffsets, BlockUVQuadTransform[] _uvQuadTransforms) {
        Shape = _shape;
        UVUnwrapMode = _uvUnwrapMode;
        UVQuadOffsets = _uvQuadOffsets;
        UVQuadTransforms = _uvQuadTransforms;
    }

    public BlockUVUnwrapMode UVUnwrapMode { get; private set; }

    /// <summary>
    /// Resizes the quad arrays when the shape's quad count changed, resets every transform to None,
    /// then takes offsets from BlockLayout.ComputeUVQuadOffsets. When that returns null the current
    /// offsets stay, and these are all-zero points if the arrays were just reallocated.
    /// </summary>
    public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, ushort _uiTileSize) {
        UVUnwrapMode = _unwrapMode;
        // Allocate new quads as needed.
        int iTargetTransformCount = BlockLayout.QuadsPerShape[Shape];
        if (UVQuadOffsets.Length != iTargetTransformCount) {
            UVQuadOffsets = new Point[iTargetTransformCount];
            UVQuadTransforms = new BlockUVQuadTransform[iTargetTransformCount];
        }
        // Reset transforms.
        for (int iQuadIndex = 0; iQuadIndex < UVQuadTransforms.Length; ++iQuadIndex) {
            UVQuadTransforms[iQuadIndex] = BlockUVQuadTransform.None;
        }
        // Unwrap UVs.
        UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(Shape, UVUnwrapMode, _uvBaseOffset, _uiTileSize) ?? UVQuadOffsets;
    }

    #endregion

    #region Members
    public BlockShape Shape;
    public Point[] UVQuadOffsets;
    public BlockUVQuadTransform[] UVQuadTransforms;
    #endregion
}


} // End of namespace CraftStudioCommon.ProjectData
