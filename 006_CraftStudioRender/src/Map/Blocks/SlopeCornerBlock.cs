/*
 * Builds the mesh for a corner slope block and maps its faces onto tile-set pixels. The mesh is a
 * pyramid whose apex sits above one bottom corner. The constructor passes the shape's quad count
 * from BlockLayout.QuadsPerShape first, then sets positions, then normals, and sets UVs last. Four
 * of its five quads are triangles, made by listing the apex twice. The static methods take a quad
 * index and a tile's pixel offset and return that face's texture corners and center, with faces 1
 * and 2 stretched to fit their longer sloped edge.
 */
using System;

using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    public class SlopeCornerBlock : BaseBlock
    {
        public SlopeCornerBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // A 16-pixel tile spans one unit, so a 32-pixel tile gives a block 2 units wide.
            var fUnitSize = _uiTileSize/16f;

            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.SlopeCorner]);
            // v1 is the apex at the top +X/−Z corner, and v2 is the bottom corner straight beneath
            // it. v2 to v5 form the bottom square.
            var v1 = new Vector3(0.5f, 0.5f, -0.5f) * fUnitSize;
            var v2 = new Vector3(0.5f, -0.5f, -0.5f) * fUnitSize;
            var v3 = new Vector3(-0.5f, -0.5f, -0.5f) * fUnitSize;
            var v4 = new Vector3(-0.5f, -0.5f, 0.5f) * fUnitSize;
            var v5 = new Vector3(0.5f, -0.5f, 0.5f) * fUnitSize;

            // Quads 0 and 3 lie on the +X and −Z walls, 1 and 2 are the slopes running down to the
            // far bottom edges, and 4 is the bottom.
            SetupQuadPositions(0, new[] { v1, v1, v5, v2 });
            SetupQuadPositions(1, new[] { v1, v1, v4, v5 });
            SetupQuadPositions(2, new[] { v1, v1, v3, v4 });
            SetupQuadPositions(3, new[] { v1, v1, v2, v3 });
            SetupQuadPositions(4, new[] { v4, v3, v2, v5 });

            SetupQuadNormal(0, Vector3.UnitX);
            // For quad 1, (v4−v1)×(v5−v1) = (−1,−1,1)×(0,−1,1) = (0,1,1), which normalizes to
            // about (0, 0.707, 0.707). Quad 2 gives (−1,1,0) the same way.
            var normal1 = new Vector3(0, 1, 1);
            normal1.Normalize();
            SetupQuadNormal(1, normal1);
            var normal2 = new Vector3(-1, 1, 0);
            normal2.Normalize();
            SetupQuadNormal(2, normal2);
            SetupQuadNormal(3, -Vector3.UnitZ);
            SetupQuadNormal(4, -Vector3.UnitY);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Every face of this shape uses the center of a full tile, but for the sloped faces 1 and
        /// 2, whose area is 1.4 tiles tall.
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // A slope runs √2 ≈ 1.41 units against 1 for a wall, hence the 1.4. The cast
            // truncates, so a 16-pixel tile gives sizeY 22 and a center of (X+8, Y+11).
            var sizeY = (_iQuad == 1 || _iQuad == 2) ? (ushort)(_uiTileSize * 1.4f) : _uiTileSize;
            return new Point(_uvOffset.X + (_uiTileSize / 2), _uvOffset.Y + (sizeY / 2));
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            var results = new Point[4];

            // For quads 0 to 3, two of the four entries share a point, which cuts the texture to a
            // right triangle of the tile. Quads 1 and 2 extend down by (int)(tile × 0.4), which is
            // 6 pixels for a 16-pixel tile and matches the 22 used by GetUVCenter. Any other index
            // gets the full square.
            switch (_iQuad)
            {
                case 0:
                    results[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    results[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    results[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    results[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                case 1:
                    results[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    results[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    results[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    results[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    break;
                case 2:
                    results[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    results[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    results[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    results[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize + (int)(_uiTileSize * 0.4f));
                    break;
                case 3:
                    results[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    results[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    results[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    results[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
                default:
                    results[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    results[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    results[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    results[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
            }

            return results;
        }
    }
}
