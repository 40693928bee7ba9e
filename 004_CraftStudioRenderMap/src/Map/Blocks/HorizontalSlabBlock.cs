/*
 * Builds the mesh of a half-height block that fills the lower half of its cell. It uses six quads
 * whose corners are scaled by the tile size over 16. BuildArraysForQuads first sizes the arrays,
 * then each quad gets its positions, an axis normal and finally UVs through SetupQuadUVs. The two
 * static methods give each quad's texture area in pixels from a tile offset: the whole tile for
 * the bottom and top quads 3 and 5, and the upper half of the tile for the four half-tall sides.
 */
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Encapsulates the mesh of a horizontal slab block.
    /// </summary>
    public class HorizontalSlabBlock : BaseBlock
    {
        /// <summary>
        /// Create a horizontal slab block, create the mesh and set uv positions.
        /// </summary>
        /// <param name="_blockType">CraftStudio block type.</param>
        /// <param name="_uiTileSize">Size of the tiles.</param>
        /// <param name="_vTileSetSize">The size of the tile set.</param>
        public HorizontalSlabBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // The integer tile size is divided by a float, so nothing is truncated. A 16 pixel
            // tile gives a scale of 1 and corners at ±0.5, and a 32 pixel tile gives 2 and corners
            // at ±1.
            float fBlockScale = _uiTileSize / 16.0f;

            // Basic initializations.
            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.HorizontalSlab]);

            // Position the quads.
            Vector3 vTopLeftBack = new Vector3(-0.5f, 0.0f, -0.5f) * fBlockScale;
            // The "top" corners sit at y = 0 and the "bottom" ones at y = -0.5. The slab is
            // therefore half as tall as it is wide and rests on the cell floor.
            Vector3 vTopRightBack = new Vector3(0.5f, 0.0f, -0.5f) * fBlockScale;
            Vector3 vTopRightFront = new Vector3(0.5f, 0.0f, 0.5f) * fBlockScale;
            Vector3 vTopLeftFront = new Vector3(-0.5f, 0.0f, 0.5f) * fBlockScale;
            Vector3 vBottomLeftBack = new Vector3(-0.5f, -0.5f, -0.5f) * fBlockScale;
            Vector3 vBottomRightFront = new Vector3(0.5f, -0.5f, 0.5f) * fBlockScale;
            Vector3 vBottomLeftFront = new Vector3(-0.5f, -0.5f, 0.5f) * fBlockScale;
            Vector3 vBottomRightBack = new Vector3(0.5f, -0.5f, -0.5f) * fBlockScale;
 
            // Quad indices are 0 front, 1 back, 2 right, 3 bottom, 4 left and 5 top. The sides 0,
            // 1, 2 and 4 list their corners as upper right, upper left, lower left, lower right as
            // seen from outside, which is the same corner order GetUVPoints returns.
            this.SetupQuadPositions(0, new Vector3[] { vTopRightFront, vTopLeftFront, vBottomLeftFront, vBottomRightFront });
            this.SetupQuadPositions(1, new Vector3[] { vTopLeftBack, vTopRightBack, vBottomRightBack, vBottomLeftBack });
            this.SetupQuadPositions(2, new Vector3[] { vTopRightBack, vTopRightFront, vBottomRightFront, vBottomRightBack });
            this.SetupQuadPositions(3, new Vector3[] { vBottomRightFront, vBottomLeftFront, vBottomLeftBack, vBottomRightBack });
            this.SetupQuadPositions(4, new Vector3[] { vTopLeftFront, vTopLeftBack, vBottomLeftBack, vBottomLeftFront });
            this.SetupQuadPositions(5, new Vector3[] { vTopRightBack, vTopLeftBack, vTopLeftFront, vTopRightFront });
 
            // Normals use the same index order as the positions, so quad 3 points down and quad 5
            // points up.
            this.SetupQuadNormal(0, Vector3.UnitZ);
            this.SetupQuadNormal(1, -Vector3.UnitZ);
            this.SetupQuadNormal(2, Vector3.UnitX);
            this.SetupQuadNormal(3, -Vector3.UnitY);
            this.SetupQuadNormal(4, -Vector3.UnitX);
            this.SetupQuadNormal(5, Vector3.UnitY);

            // This call comes after the quad arrays have been built and filled.
            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// With a 16 pixel tile and offset (0, 0), quads 3 and 5 give (8, 8) and the sides give (8,
        /// 4). Integer division rounds odd sizes down, so a 15 pixel tile gives (7, 7) and (7, 3).
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // Half the tile across, and the middle of the area GetUVPoints gives: a quarter down
            // for the half-tall sides, half down for the full-tile top and bottom (3 and 5).
            switch (_iQuad)
            {
                case 3:
                case 5:
                    return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + _uiTileSize / 2);
                default:
                    return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + _uiTileSize / 4);
            }
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] auvs = new Point[4];
            ushort iWidth = _uiTileSize;
            ushort iHeight = _uiTileSize;

            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                    // The sides are half as tall as the slab is wide, so they take only the tile's
                    // upper half. A 16 pixel tile gives them a 16 by 8 area, while top and bottom
                    // keep 16 by 16.
                    iHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners run upper right, upper left, lower left, lower right, with rows growing
            // downward from the offset. For offset (0, 0) and a 16 pixel tile, quad 0 yields (16,
            // 0), (0, 0), (0, 8), (16, 8).
            auvs[0] = new Point(_uvOffset.X + iWidth, _uvOffset.Y);
            auvs[1] = new Point(_uvOffset.X, _uvOffset.Y);
            auvs[2] = new Point(_uvOffset.X, _uvOffset.Y + iHeight);
            auvs[3] = new Point(_uvOffset.X + iWidth, _uvOffset.Y + iHeight);

            return auvs;
        }
    }
}
