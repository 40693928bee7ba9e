/*
 * Builds the mesh of a block with a full square top and an underside that slopes from the top
 * front edge down to the bottom back edge. It uses six corner points scaled by the tile size over
 * 16. The five quads are the back square, two triangular sides stored as quads with one repeated
 * corner, the slope and the top. Each quad gets positions, a normal and then UVs via SetupQuadUVs,
 * after BuildArraysForQuads has sized the arrays. The static UV methods give each quad's pixel
 * area from a tile offset, repeating a texture corner where the position list repeats a vertex and
 * stretching the slope's area upward.
 */
using System;
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Encapsulates the mesh of an inverted slope block.
    /// </summary>
    public class InvertedSlopeBlock : BaseBlock
    {
        /// <summary>
        /// Create an inverted slope block, create the mesh and set uv positions.
        /// </summary>
        /// <param name="_blockType">CraftStudio block type.</param>
        /// <param name="_uiTileSize">Size of the tiles.</param>
        /// <param name="_vTileSetSize">The size of the tile set.</param>
        public InvertedSlopeBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // A 16 pixel tile gives a scale of 1, placing corners at ±0.5, and a 32 pixel tile
            // places them at ±1.
            float fBlockScale = _uiTileSize / 16.0f;

            // Basic initializations.
            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.InvertedSlope]);

            // Position the quads.
            Vector3 vTopLeftBack = new Vector3(-0.5f, 0.5f, -0.5f) * fBlockScale;
            // Only six corners are needed: the four top ones and the two bottom back ones. There
            // is no bottom front edge, because the slope meets the top at the front.
            Vector3 vTopRightBack = new Vector3(0.5f, 0.5f, -0.5f) * fBlockScale;
            Vector3 vBottomRightBack = new Vector3(0.5f, -0.5f, -0.5f) * fBlockScale;
            Vector3 vBottomLeftBack = new Vector3(-0.5f, -0.5f, -0.5f) * fBlockScale;
            Vector3 vTopLeftFront = new Vector3(-0.5f, 0.5f, 0.5f) * fBlockScale;
            Vector3 vTopRightFront = new Vector3(0.5f, 0.5f, 0.5f) * fBlockScale;
 
            // Quad 0 is the full back face.
            this.SetupQuadPositions(0, new Vector3[] { vTopLeftBack, vTopRightBack, vBottomRightBack, vBottomLeftBack });
            // Quad 1 is the right triangle. Its second and third entries are the same point, so
            // the quad collapses to three distinct corners.
            this.SetupQuadPositions(1, new Vector3[] { vTopRightBack, vTopRightFront, vTopRightFront, vBottomRightBack });
            // Quad 2 is the slope, running from the top front edge to the bottom back edge.
            this.SetupQuadPositions(2, new Vector3[] { vTopRightFront, vTopLeftFront, vBottomLeftBack, vBottomRightBack });
            // Quad 3 is the left triangle, whose first and last entries are the same point.
            this.SetupQuadPositions(3, new Vector3[] { vTopLeftFront, vTopLeftBack, vBottomLeftBack, vTopLeftFront });
            this.SetupQuadPositions(4, new Vector3[] { vTopRightBack, vTopLeftBack, vTopLeftFront, vTopRightFront });

            this.SetupQuadNormal(0, -Vector3.UnitZ);
            this.SetupQuadNormal(1, Vector3.UnitX);
            // Normal calculation for quad 2.
            Vector3 vQuad2Normal = new Vector3(0, -1, 1); vQuad2Normal.Normalize();
            // (0, -1, 1) has length √2, so normalizing gives about (0, -0.707, 0.707). That vector
            // points down and forward, square to the slope.
            this.SetupQuadNormal(2, vQuad2Normal);
            this.SetupQuadNormal(3, -Vector3.UnitX);
            this.SetupQuadNormal(4, Vector3.UnitY);

            // UVs are set last, once the arrays, positions and normals are in place.
            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// The sloped quad 2 is longer than a tile side, so its area is stretched to 1.4 tile
        /// heights, starting 0.4 tile above the offset; with a 16 pixel tile the height is 22 and
        /// the center sits 11 below its top, 5 below the offset.
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort iHeight = _uiTileSize;

            switch (_iQuad)
            {
                case 2:
                    iHeight = (ushort)(_uiTileSize * 1.4f);
                    break;
            }

            // The ushort operands are promoted to int, so _uiTileSize - iHeight can go negative
            // for quad 2 without wrapping. Every other quad keeps iHeight equal to the tile and
            // lands at the tile middle, which is (8, 8) for offset (0, 0) and a 16 pixel tile.
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + (_uiTileSize - iHeight) + iHeight / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] auvs = new Point[4];

            switch (_iQuad)
            {
                // Corners 1 and 2 both sit at the offset, mirroring the repeated vertex in quad
                // 1's positions.
                case 1:
                    auvs[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    auvs[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    auvs[2] = new Point(_uvOffset.X, _uvOffset.Y);
                    auvs[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                // The top edge is raised by (int)(tile × 0.4) rows. With a 16 pixel tile, 6.4
                // truncates to 6, so the area spans from 6 rows above the offset to 16 below it.
                case 2:
                    auvs[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                    auvs[1] = new Point(_uvOffset.X, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
                    auvs[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    auvs[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                // Corners 0 and 3 are both the upper right point, matching quad 3's repeated first
                // and last vertex.
                case 3:
                    auvs[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    auvs[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    auvs[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    auvs[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    break;
                // The back and top quads, 0 and 4, take the whole tile.
                default:
                    auvs[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    auvs[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    auvs[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    auvs[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
            }

            return auvs;
        }
    }
}
