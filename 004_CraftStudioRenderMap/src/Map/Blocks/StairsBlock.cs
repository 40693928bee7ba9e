/*
 * Builds the vertex data for a stair-shaped block made of ten quads: a full-width lower step, plus
 * a full-height half along the -Z side. The constructor sizes the buffers, places each quad's four
 * corners and gives each quad an axis-aligned normal. It then calls SetupQuadUVs. The two static
 * methods map a quad index to a pixel rectangle on the tile set. Both choose the same width and
 * height for a given quad, so the centre always lies in the middle of that quad's rectangle.
 */
using CraftStudio.Render.Maths;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map.Blocks
{
    public class StairsBlock : BaseBlock
    {
        public StairsBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // A 16-pixel tile edge becomes one world unit. For example, a 32-pixel tile gives 2.0,
            // so every corner below sits at ±1.0 or 0.
            float fQuadSize = _uiTileSize / 16.0f;

            // Buffers are sized from the shared layout entry for the Stairs shape. Indices 0 to 9
            // are filled below, so that entry has to allow ten quads.
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Stairs]);

            // Y is up (quad 9 lies at y = +0.5 and faces +Y). The step edge runs along y = 0, z =
            // 0.
            Vector3 v000 = new Vector3(-0.5f, 0.5f, -0.5f) * fQuadSize;
            Vector3 v100 = new Vector3(0.5f, 0.5f, -0.5f) * fQuadSize;
            Vector3 v110 = new Vector3(0.5f, -0.5f, -0.5f) * fQuadSize;
            Vector3 v010 = new Vector3(-0.5f, -0.5f, -0.5f) * fQuadSize;
            Vector3 v101min = new Vector3(0.5f, 0.0f, +0.5f) * fQuadSize;
            Vector3 v001min = new Vector3(-0.5f, 0.0f, +0.5f) * fQuadSize;
            Vector3 v100min = new Vector3(0.5f, 0.0f, -0.5f) * fQuadSize;
            Vector3 v000min = new Vector3(-0.5f, 0.0f, -0.5f) * fQuadSize;
            Vector3 v1001 = new Vector3(0.5f, 0.0f, 0.0f) * fQuadSize;
            Vector3 v0001 = new Vector3(-0.5f, 0.0f, 0.0f) * fQuadSize;
            Vector3 v1000 = new Vector3(0.5f, 0.5f, 0.0f) * fQuadSize;
            Vector3 v0000 = new Vector3(-0.5f, 0.5f, 0.0f) * fQuadSize;
            Vector3 v0110 = new Vector3(-0.5f, -0.5f, +0.5f) * fQuadSize;
            Vector3 v1110 = new Vector3(0.5f, -0.5f, +0.5f) * fQuadSize;

            // Quads 1 and 2 are the two +Z risers and 8 and 9 the two treads. Quads 3/4 and 6/7
            // split each side into a lower full-depth strip and an upper quarter. Quads 0 and 5
            // are the full -Z face and the bottom.
            SetupQuadPositions(0, new Vector3[] { v000, v100, v110, v010 });
            SetupQuadPositions(1, new Vector3[] { v101min, v001min, v0110, v1110 });
            SetupQuadPositions(2, new Vector3[] { v1000, v0000, v0001, v1001 });
            SetupQuadPositions(3, new Vector3[] { v100min, v101min, v1110, v110 });
            SetupQuadPositions(4, new Vector3[] { v100, v1000, v1001, v100min });
            SetupQuadPositions(5, new Vector3[] { v1110, v0110, v010, v110 });
            SetupQuadPositions(6, new Vector3[] { v001min, v000min, v010, v0110 });
            SetupQuadPositions(7, new Vector3[] { v0000, v000, v000min, v0001 });
            SetupQuadPositions(8, new Vector3[] { v1001, v0001, v001min, v101min });
            SetupQuadPositions(9, new Vector3[] { v100, v000, v0000, v1000 });

            // Each normal matches the plane its quad lies in. Where a face is split in two, both
            // parts share the same normal.
            SetupQuadNormal(0, -Vector3.UnitZ);
            SetupQuadNormal(1, Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitZ);
            SetupQuadNormal(3, Vector3.UnitX);
            SetupQuadNormal(4, Vector3.UnitX);
            SetupQuadNormal(5, -Vector3.UnitY);
            SetupQuadNormal(6, -Vector3.UnitX);
            SetupQuadNormal(7, -Vector3.UnitX);
            SetupQuadNormal(8, Vector3.UnitY);
            SetupQuadNormal(9, Vector3.UnitY);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Returns the middle of the quad's tile-set rectangle using integer division. With a
        /// 16-pixel tile and offset (32, 0), quad 3 is 16×8, so the centre is (40, 4).
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort uWidth = _uiTileSize;
            ushort uHeight = _uiTileSize;

            // Sizes follow the geometry: risers, lower side strips and treads use half the tile
            // height, and the upper side quarters 4 and 7 halve both dimensions. Quads 0 and 5,
            // and any index outside these cases, keep the full tile.
            switch (_iQuad)
            {
                case 1:
                case 2:
                case 3:
                case 6:
                case 8:
                case 9:
                    uHeight = (ushort)(_uiTileSize / 2);
                    break;
                case 4:
                case 7:
                    uWidth = (ushort)(_uiTileSize / 2);
                    uHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            return new Point(_uvOffset.X + uWidth / 2, _uvOffset.Y + uHeight / 2);
        }

        /// <summary>
        /// Corners come out as (X+w, Y), (X, Y), (X, Y+h), (X+w, Y+h). With a 16-pixel tile, offset
        /// (32, 0) and quad 4, they are (40, 0), (32, 0), (32, 8), (40, 8).
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] aPoints = new Point[4];

            ushort uWidth = _uiTileSize;
            ushort uHeight = _uiTileSize;

            // This switch has to stay in step with the one in GetUVCenter, or a quad's centre
            // would stop being the middle of its rectangle.
            switch (_iQuad)
            {
                case 1:
                case 2:
                case 3:
                case 6:
                case 8:
                case 9:
                    uHeight = (ushort)(_uiTileSize / 2);
                    break;
                case 4:
                case 7:
                    uWidth = (ushort)(_uiTileSize / 2);
                    uHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            aPoints[0] = new Point(_uvOffset.X + uWidth, _uvOffset.Y);
            aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
            aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + uHeight);
            aPoints[3] = new Point(_uvOffset.X + uWidth, _uvOffset.Y + uHeight);

            return aPoints;
        }
    }
}
