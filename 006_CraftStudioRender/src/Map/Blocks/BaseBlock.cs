/*
 * Holds the UV pipeline that the block shapes share. GetUVCenter and GetUVPoints pass a shape and
 * quad index on to the static methods of the matching block class. A block's constructor calls
 * SetupQuadUVs after setting positions and normals. For each quad, it runs the tile offset through
 * those lookups, mirrors and rotates the pixel rectangle about its centre, nudges it inward and
 * divides by the tile set size, then hands the four UVs to SetupQuadUV.
 */
using System;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Atomic element of block. Depending on the shape, it occupies a different number of quads.
    /// </summary>
    public abstract class BaseBlock : Primitive
    {
        #region IMPLEMENTATION

        /// <summary>
        /// Get the center of the UV for a quad for a shape.
        /// </summary>
        public static Point GetUVCenter(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // A shape without a case throws NotSupportedException instead of returning a default
            // centre; GetUVPoints below does the same.
            switch (_shape)
            {
                case BlockShape.Cube: { return CubeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Pane: { return PaneBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.PaneCorner: { return PaneCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Stairs: { return StairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.InvertedStairs: { return InvertedStairsBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.StairsCorner: { return StairsCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Slope: { return SlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.InvertedSlope: { return InvertedSlopeBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.SlopeCorner: { return SlopeCornerBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.HorizontalSlab: { return HorizontalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.VerticalSlab: { return VerticalSlabBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Post: { return PostBlock.GetUVCenter(_iQuad, _uvOffset, _uiTileSize); }
                default: { throw new NotSupportedException(); }
            }
        }

        /// <summary>
        /// Get the coordinate for each point of the UV for a quad of a shape.
        /// </summary>
        public static Point[] GetUVPoints(BlockShape _shape, int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            switch (_shape)
            {
                case BlockShape.Cube: { return CubeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Pane: { return PaneBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.PaneCorner: { return PaneCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Stairs: { return StairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.InvertedStairs: { return InvertedStairsBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.StairsCorner: { return StairsCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Slope: { return SlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.InvertedSlope: { return InvertedSlopeBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.SlopeCorner: { return SlopeCornerBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.HorizontalSlab: { return HorizontalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.VerticalSlab: { return VerticalSlabBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                case BlockShape.Post: { return PostBlock.GetUVPoints(_iQuad, _uvOffset, _uiTileSize); }
                default: { throw new NotSupportedException(); }
            }
        }

        /// <summary>
        /// Get the points of a quad normalized for the size of the tileset and with a small offset.
        /// </summary>
        public static Vector2[] GetNormalizedUVQuad(Point[] _aUVPoints, Point _center, Vector2 _vTileSetSize)
        {
            // Only the first four points are read, so _aUVPoints needs at least four entries.
            Vector2[] resultPoints = new Vector2[4];
            for (int iPoint = 0; iPoint < 4; iPoint++)   /// Normalize and apply an offset to avoid edge artefacts.
            {
                // Each coordinate moves 0.01 texel toward the centre; a coordinate equal to the
                // centre moves down by 0.01. Example: tile 16, offset (32,0), centre (40,8). The
                // point (48,0) becomes (47.99, 0.01), and with a 256×256 tile set that gives about
                // (0.18746, 0.000039).
                resultPoints[iPoint] = new Vector2(_aUVPoints[iPoint].X + 0.01f * ((_aUVPoints[iPoint].X < _center.X) ? (1) : (-1)), _aUVPoints[iPoint].Y + 0.01f * ((_aUVPoints[iPoint].Y < _center.Y) ? (1) : (-1))) / _vTileSetSize;
            }
            return resultPoints;
        }

        /// <summary>
        /// Transform the points of a quad to fit a specified orientation.
        /// </summary>
        public static Point[] ApplyQuadUVTransform(Point[] _aUV, Point _origin, BlockUVQuadTransform _transform)
        {
            // Both mirrors write into _aUV, so the caller's array changes too. Each reflects a
            // coordinate as 2 × origin − value; with origin X 8, X 16 becomes 0. Mirroring happens
            // before rotation.
            if (_transform.HasFlag(BlockUVQuadTransform.MirrorHorizontal))
            {
                for (int iPoint = 0; iPoint < 4; iPoint++)
                {
                    _aUV[iPoint] = new Point(_origin.X + (_origin.X - _aUV[iPoint].X), _aUV[iPoint].Y);
                }
            }
            if (_transform.HasFlag(BlockUVQuadTransform.MirrorVertical))
            {
                for (int iPoint = 0; iPoint < 4; iPoint++)
                {
                    _aUV[iPoint] = new Point(_aUV[iPoint].X, _origin.Y + (_origin.Y - _aUV[iPoint].Y));
                }
            }
            Point[] aFinalUV = new Point[4];
            int iRotXCos = 1;
            int iRotXSin = 0;
            // Only one rotation is applied: Rotate90, Rotate180 and Rotate270 are tested in that
            // order, and the first one present wins. With none present, cos 1 and sin 0 leave the
            // points where they are.
            if (_transform.HasFlag(BlockUVQuadTransform.Rotate90))
            {
                iRotXCos = 0;
                iRotXSin = 1;
            }
            else if (_transform.HasFlag(BlockUVQuadTransform.Rotate180))
            {
                iRotXCos = -1;
                iRotXSin = 0;
            }
            else if (_transform.HasFlag(BlockUVQuadTransform.Rotate270))
            {
                iRotXCos = 0;
                iRotXSin = -1;
            }
            for (int iPoint = 0; iPoint < 4; iPoint++)   /// Make rotation.
            {
                // Example: origin (8,8), point (16,0) with Rotate90 gives dx 8 and dy −8, so X = 8
                // − (−8) = 16 and Y = 8 + 8 = 16. The top-right corner becomes the bottom-right
                // corner.
                aFinalUV[iPoint].X = _origin.X + (_aUV[iPoint].X - _origin.X) * iRotXCos - (_aUV[iPoint].Y - _origin.Y) * iRotXSin;
                aFinalUV[iPoint].Y = _origin.Y + (_aUV[iPoint].X - _origin.X) * iRotXSin + (_aUV[iPoint].Y - _origin.Y) * iRotXCos;
            }
            return aFinalUV;
        }

        /// <summary>
        /// Setup quads UVs according to the block type settings.
        /// </summary>
        public void SetupQuadUVs(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // The quad count comes from UVQuadOffsets, and UVQuadTransforms is read at the same
            // index, so it must be at least as long.
            for (int iQuad = 0; iQuad < _blockType.UVQuadOffsets.Length; iQuad++)
            {
                // The centre comes from the untransformed offset and is used both as the pivot for
                // mirroring and rotation and as the target of the inward nudge.
                Point quadCenter = GetUVCenter(_blockType.Shape, iQuad, _blockType.UVQuadOffsets[iQuad], _uiTileSize);
                Point[] aNewPoints = ApplyQuadUVTransform(GetUVPoints(_blockType.Shape, iQuad, _blockType.UVQuadOffsets[iQuad], _uiTileSize), quadCenter, _blockType.UVQuadTransforms[iQuad]);
                Vector2[] aUVData = GetNormalizedUVQuad(aNewPoints, quadCenter, _vTileSetSize);
                SetupQuadUV(iQuad, aUVData);
            }
        }

        #endregion
    }
}
