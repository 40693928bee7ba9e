/*
 * Builds a corner stair block. The lower half, from y −0.5 to 0, is a full slab, and a
 * quarter-sized step fills the +X/−Z quarter up to y 0.5. The constructor scales sixteen corner
 * points, wires them into twelve axis-aligned quads with normals, and sets UVs last. GetUVCenter
 * and GetUVPoints size each face's texture rectangle from that face's real extent, so their two
 * switches must list the same quads as each other and as the geometry.
 */
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    public class StairsCornerBlock : BaseBlock
    {
        public StairsCornerBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            var fBlockScale = _uiTileSize/16f;

            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.StairsCorner]);
            // v1 to v4 form the step top at y 0.5. v5, v6, v7, v9, v11, v13, v15 and v16 lie on
            // the middle plane y 0. v8, v10, v12 and v14 are the bottom corners.
            var v1 = new Vector3(0.5f, 0.5f, -0.5f) * fBlockScale;
            var v2 = new Vector3(0f, 0.5f, -0.5f) * fBlockScale;
            var v3 = new Vector3(0.5f, 0.5f, 0f) * fBlockScale;
            var v4 = new Vector3(0f, 0.5f, 0f) * fBlockScale;
            var v5 = new Vector3(-0.5f, 0f, 0f) * fBlockScale;
            var v6 = new Vector3(0f, 0f, 0f) * fBlockScale;
            var v7 = new Vector3(0f, 0f, -0.5f) * fBlockScale;
            var v8 = new Vector3(-0.5f, -0.5f, -0.5f) * fBlockScale;
            var v9 = new Vector3(-0.5f, 0f, 0.5f) * fBlockScale;
            var v10 = new Vector3(-0.5f, -0.5f, 0.5f) * fBlockScale;
            var v11 = new Vector3(0.5f, 0f, 0.5f) * fBlockScale;
            var v12 = new Vector3(0.5f, -0.5f, 0.5f) * fBlockScale;
            var v13 = new Vector3(0.5f, 0f, -0.5f) * fBlockScale;
            var v14 = new Vector3(0.5f, -0.5f, -0.5f) * fBlockScale;
            var v15 = new Vector3(-0.5f, 0f, -0.5f) * fBlockScale;
            var v16 = new Vector3(0.5f, 0f, 0f) * fBlockScale;

            // Quads 0, 1, 2, 10 and 11 are the step's top and walls, each half a unit by half a
            // unit. Quad 4 is the open quarter of the slab top and 3 the open half strip. Quads 5,
            // 6, 8 and 9 are the slab sides, one unit wide and half a unit tall, and 7 is the full
            // bottom.
            SetupQuadPositions(0, new[] { v1, v2, v4, v3 });
            SetupQuadPositions(1, new[] { v3, v4, v6, v16 });
            SetupQuadPositions(2, new[] { v1, v3, v16, v13 });
            SetupQuadPositions(3, new[] { v16, v5, v9, v11 });
            SetupQuadPositions(4, new[] { v7, v15, v5, v6 });
            SetupQuadPositions(5, new[] { v11, v9, v10, v12 });
            SetupQuadPositions(6, new[] { v13, v11, v12, v14 });
            SetupQuadPositions(7, new[] { v12, v10, v8, v14 });
            SetupQuadPositions(8, new[] { v15, v13, v14, v8 });
            SetupQuadPositions(9, new[] { v9, v15, v8, v10 });
            SetupQuadPositions(10, new[] { v2, v1, v13, v7 });
            SetupQuadPositions(11, new[] { v4, v2, v7, v6 });

            SetupQuadNormal(0, Vector3.UnitY);
            // Quad 1 on plane z = 0 faces +Z and quad 11 on x = 0 faces −X, both toward the open
            // quarter above the slab.
            SetupQuadNormal(1, Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitX);
            SetupQuadNormal(3, Vector3.UnitY);
            SetupQuadNormal(4, Vector3.UnitY);
            SetupQuadNormal(5, Vector3.UnitZ);
            SetupQuadNormal(6, Vector3.UnitX);
            SetupQuadNormal(7, -Vector3.UnitY);
            SetupQuadNormal(8, -Vector3.UnitZ);
            SetupQuadNormal(9, -Vector3.UnitX);
            SetupQuadNormal(10, -Vector3.UnitZ);
            SetupQuadNormal(11, -Vector3.UnitX);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            var uiTileSizeX = _uiTileSize;
            var uiTileSizeY = _uiTileSize;

            // With a 16-pixel tile, quad 0 uses an 8×8 rectangle centered at (X+4, Y+4). Quad 5
            // uses 16×8 centered at (X+8, Y+4). Quad 7, or any index not listed, uses 16×16
            // centered at (X+8, Y+8). Integer division drops a pixel on odd sizes, so 15 halves to
            // 7.
            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                case 10:
                case 11:
                    uiTileSizeX = (ushort)(_uiTileSize / 2);
                    uiTileSizeY = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                case 6:
                case 8:
                case 9:
                    uiTileSizeY = (ushort)(_uiTileSize / 2);
                    break;
            }
            return new Point(_uvOffset.X + (uiTileSizeX / 2), _uvOffset.Y + (uiTileSizeY / 2));
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            var results = new Point[4];

            var uiTileSizeX = _uiTileSize;
            var uiTileSizeY = _uiTileSize;

            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                case 10:
                case 11:
                    uiTileSizeX = (ushort)(_uiTileSize / 2);
                    uiTileSizeY = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                case 6:
                case 8:
                case 9:
                    uiTileSizeY = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners come back in the order top-right, top-left, bottom-left, bottom-right,
            // anchored at the offset's top-left.
            results[0] = new Point(_uvOffset.X + uiTileSizeX, _uvOffset.Y);
            results[1] = new Point(_uvOffset.X, _uvOffset.Y);
            results[2] = new Point(_uvOffset.X, _uvOffset.Y + uiTileSizeY);
            results[3] = new Point(_uvOffset.X + uiTileSizeX, _uvOffset.Y + uiTileSizeY);

            return results;
        }
    }
}
