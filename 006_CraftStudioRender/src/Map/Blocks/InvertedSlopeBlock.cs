/*
 * Builds a block with a full top face at +Y, a full face at −Z, a slanted face running from the
 * top edge at +Z down to the bottom edge at −Z, and triangular sides. BaseBlock's dispatch on the
 * block type's shape reaches GetUVCenter and GetUVPoints here to get each quad's texture
 * rectangle.
 */
using System;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Atomic element of a inverted slope block. Occupies 5 quads.
    /// </summary>
    public class InvertedSlopeBlock : BaseBlock
    {
        #region IMPLEMENTATION

        public InvertedSlopeBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            float blockSize = _uiTileSize / 16.0f;
            // The quad arrays are sized from the Slope entry of QuadsPerShape, and the five quads
            // set up below need it to be at least five.
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Slope]);
            Vector3 p0 = new Vector3(-0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 p1 = new Vector3(0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 p2 = new Vector3(0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 p3 = new Vector3(-0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 p6 = new Vector3(-0.5f, 0.5f, 0.5f) * blockSize;
            Vector3 p5 = new Vector3(0.5f, 0.5f, 0.5f) * blockSize;

            SetupQuadPositions(0, new Vector3[] { p0, p1, p2, p3 });
            // Quad 1 repeats p5, which collapses it to the triangle p1, p5, p2 on the +X side.
            // Quad 3 repeats p6, giving the triangle p6, p0, p3 on the −X side.
            SetupQuadPositions(1, new Vector3[] { p1, p5, p5, p2 });
            SetupQuadPositions(2, new Vector3[] { p5, p6, p3, p2 });
            SetupQuadPositions(3, new Vector3[] { p6, p0, p3, p6 });
            SetupQuadPositions(4, new Vector3[] { p1, p0, p6, p5 });

            SetupQuadNormal(0, -Vector3.UnitZ);
            SetupQuadNormal(1, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitX);
            SetupQuadNormal(4, Vector3.UnitY);

            // (0,−1,1) is perpendicular to both the X axis and the slant from p5 to p2, (0,−1,−1).
            // It points down and toward +Z, away from the solid, and normalizing it gives about
            // (0, −0.707, 0.707).
            Vector3 normal = new Vector3(0, -1, 1);
            normal.Normalize();
            SetupQuadNormal(2, normal);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Get the center of the UV for a quad.
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort uiHeight = _uiTileSize;
            switch (_iQuad)
            {
                // The slanted face is about 1.4 tiles tall (close to the square root of 2) and its
                // area starts above the offset, so its UV centre moves up to match. For a tile
                // size of 16, the height is 22, the area starts at -6 and the centre Y is 5.
                case 2: { uiHeight = (ushort)(_uiTileSize * 1.4f); break; }
            }
            // The ushort operands are promoted to int, so _uiTileSize − uiHeight can go negative
            // without wrapping. For every other quad the height is one tile, so the centre sits
            // half a tile in from the offset: (8,8) for tile 16.
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + (_uiTileSize - uiHeight) + uiHeight / 2);
        }

        /// <summary>
        /// Get the coordinate for each point of the UV for a quad.
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] aPoints = new Point[4];
            switch (_iQuad)
            {
                // UV points 1 and 2 coincide at the offset, matching the doubled p5, so the
                // triangle samples the tile's top-right, top-left and bottom-right corners.
                case 1:
                    {
                        aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                        aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
                        aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y);
                        aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                        break;
                    }
                case 2:
                    {
                        // The top edge is raised by 0.4 of a tile, truncated. For tile 16 the
                        // rectangle spans −6 to +16, which is 22 texels, the same height
                        // GetUVCenter uses, and it reaches into the tile row above the offset.
                        aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                        aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                        aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                        aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                        break;
                    }
                case 3:
                    {
                        // UV points 0 and 3 share the top-right corner, matching the doubled p6 in
                        // quad 3.
                        aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                        aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
                        aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                        aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                        break;
                    }
                default:
                    {
                        // Quads 0 and 4 get a full square reaching one tile right of and below the
                        // offset.
                        aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                        aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
                        aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                        aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                        break;
                    }
            }
            return aPoints;
        }

        #endregion
    }
}
