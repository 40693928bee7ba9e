/*
 * Builds a stair corner mesh: a half-height slab over the whole cell floor with a quarter-size
 * cube on its back right quarter. It uses sixteen points scaled by the tile size over 16.
 * BuildArraysForQuads sizes the arrays for twelve quads, and each quad then gets positions, an
 * axis normal and finally UVs via SetupQuadUVs. The static methods share one switch that sizes
 * each quad's tile area from its real extent. Faces of the upper step and the exposed back left
 * top get half by half, the lower slab's sides and front top strip get full width by half height,
 * and the bottom gets the whole tile. The two switches list the same cases and must be changed
 * together.
 */
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Encapsulates the mesh of a stairs corner block.
    /// </summary>
    public class StairsCornerBlock : BaseBlock
    {
        /// <summary>
        /// Create a stairs corner block, create the mesh and set uv positions.
        /// </summary>
        /// <param name="_blockType">CraftStudio block type.</param>
        /// <param name="_uiTileSize">Size of the tiles.</param>
        /// <param name="_vTileSetSize">The size of the tile set.</param>
        public StairsCornerBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // A 16 pixel tile gives a scale of 1, so the cell spans -0.5 to 0.5 on each axis.
            float fBlockScale = _uiTileSize / 16.0f;

            // Basic initializations.
            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.StairsCorner]);

            // Position the quads.
            Vector3 vTop1 = new Vector3(0.5f, 0.5f, -0.5f) * fBlockScale; // TopBackRight
            // Despite the shared vTop prefix, only vTop1 to vTop4 lie on the top plane y = 0.5.
            // The rest sit at middle height y = 0 or on the floor y = -0.5, as the trailing notes
            // say.
            Vector3 vTop2 = new Vector3(0.0f, 0.5f, -0.5f) * fBlockScale; // TopBackCenter
            Vector3 vTop3 = new Vector3(0.5f, 0.5f, 0.0f) * fBlockScale; // TopCenterRight
            Vector3 vTop4 = new Vector3(0.0f, 0.5f, 0.0f) * fBlockScale; // TopCenterCenter
            Vector3 vTop5 = new Vector3(-0.5f, 0.0f, 0.0f) * fBlockScale; // CenterLeftCenter
            Vector3 vTop6 = new Vector3(0.0f, 0.0f, 0.0f) * fBlockScale; // CenterCenterCenter
            Vector3 vTop7 = new Vector3(0.0f, 0.0f, -0.5f) * fBlockScale; // CenterCenterBack
            Vector3 vTop8 = new Vector3(-0.5f, -0.5f, -0.5f) * fBlockScale; // BottomLeftBack
            Vector3 vTop9 = new Vector3(-0.5f, 0.0f, 0.5f) * fBlockScale; // CenterLeftFront
            Vector3 vTop10 = new Vector3(-0.5f, -0.5f, 0.5f) * fBlockScale; // BottomLeftFront
            Vector3 vTop11 = new Vector3(0.5f, 0.0f, 0.5f) * fBlockScale; // CenterRightFront
            Vector3 vTop12 = new Vector3(0.5f, -0.5f, 0.5f) * fBlockScale; // BottomRightFront
            Vector3 vTop13 = new Vector3(0.5f, 0.0f, -0.5f) * fBlockScale; // CenterRightBack
            Vector3 vTop14 = new Vector3(0.5f, -0.5f, -0.5f) * fBlockScale; // BottomRightBack
            Vector3 vTop15 = new Vector3(-0.5f, 0.0f, -0.5f) * fBlockScale; // CenterLeftBack
            Vector3 vTop16 = new Vector3(0.5f, 0.0f, 0.0f) * fBlockScale; // CenterRightCenter
 
            // Quads 0, 1, 2, 10 and 11 enclose the upper step as half by half squares: its top,
            // its front at z = 0, its right side, its back, and its left at x = 0.
            this.SetupQuadPositions(0, new Vector3[] { vTop1, vTop2, vTop4, vTop3 });
            this.SetupQuadPositions(1, new Vector3[] { vTop3, vTop4, vTop6, vTop16 });
            this.SetupQuadPositions(2, new Vector3[] { vTop1, vTop3, vTop16, vTop13 });
            // Quads 3 and 4 make up the lower slab's exposed top at y = 0. Quad 3 is the
            // full-width strip in front of z = 0, and quad 4 is the back left quarter beside the
            // upper step.
            this.SetupQuadPositions(3, new Vector3[] { vTop16, vTop5, vTop9, vTop11 });
            this.SetupQuadPositions(4, new Vector3[] { vTop7, vTop15, vTop5, vTop6 });
            // Quads 5 to 9 are the lower slab's front, right, bottom, back and left faces. The
            // bottom is a full square, and each of the four sides is full width and half height.
            this.SetupQuadPositions(5, new Vector3[] { vTop11, vTop9, vTop10, vTop12 });
            this.SetupQuadPositions(6, new Vector3[] { vTop13, vTop11, vTop12, vTop14 });
            this.SetupQuadPositions(7, new Vector3[] { vTop12, vTop10, vTop8, vTop14 });
            this.SetupQuadPositions(8, new Vector3[] { vTop15, vTop13, vTop14, vTop8 });
            this.SetupQuadPositions(9, new Vector3[] { vTop9, vTop15, vTop8, vTop10 });
            this.SetupQuadPositions(10, new Vector3[] { vTop2, vTop1, vTop13, vTop7 });
            this.SetupQuadPositions(11, new Vector3[] { vTop4, vTop2, vTop7, vTop6 });

            // Three quads (0, 3 and 4) face up. The upper step's back and left faces (10 and 11)
            // share -Z and -X with the lower slab's back and left (8 and 9).
            this.SetupQuadNormal(0, Vector3.UnitY);
            this.SetupQuadNormal(1, Vector3.UnitZ);
            this.SetupQuadNormal(2, Vector3.UnitX);
            this.SetupQuadNormal(3, Vector3.UnitY);
            this.SetupQuadNormal(4, Vector3.UnitY);
            this.SetupQuadNormal(5, Vector3.UnitZ);
            this.SetupQuadNormal(6, Vector3.UnitX);
            this.SetupQuadNormal(7, -Vector3.UnitY);
            this.SetupQuadNormal(8, -Vector3.UnitZ);
            this.SetupQuadNormal(9, -Vector3.UnitX);
            this.SetupQuadNormal(10, -Vector3.UnitZ);
            this.SetupQuadNormal(11, -Vector3.UnitX);

            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Returns the middle of the area GetUVPoints gives for the same quad. For offset (0, 0)
        /// and a 16 pixel tile, the half squares give (4, 4), the strips (8, 4), and the bottom
        /// quad 7 (8, 8).
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            ushort iWidth = _uiTileSize;
            ushort iHeight = _uiTileSize;

            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                case 10:
                case 11:
                    // These are the half by half faces: the upper step's five faces and the back
                    // left quarter of the lower top.
                    iWidth = (ushort)(_uiTileSize / 2);
                    iHeight = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                case 6:
                case 8:
                case 9:
                    // These are full-width, half-height areas: the front top strip and the four
                    // sides of the lower slab.
                    iHeight = (ushort)(_uiTileSize / 2);
                    break;
            }
 
            // Integer division truncates twice, so a 15 pixel tile gives 7 for a half and 3 for
            // the middle of that half.
            return new Point(_uvOffset.X + iWidth / 2, _uvOffset.Y + iHeight / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // This uses the same case list as GetUVCenter, so the center always falls inside the
            // area returned here.
            Point[] auvs = new Point[4];
            ushort iWidth = _uiTileSize;
            ushort iHeight = _uiTileSize;

            switch (_iQuad)
            {
                case 0:
                case 1:
                case 2:
                case 4:
                case 10:
                case 11:
                    iWidth = (ushort)(_uiTileSize / 2);
                    iHeight = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                case 6:
                case 8:
                case 9:
                    iHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners run upper right, upper left, lower left, lower right, with rows growing
            // downward. For quad 3, offset (0, 0) and a 16 pixel tile, this yields (16, 0), (0,
            // 0), (0, 8), (16, 8).
            auvs[0] = new Point(_uvOffset.X + iWidth, _uvOffset.Y);
            auvs[1] = new Point(_uvOffset.X, _uvOffset.Y);
            auvs[2] = new Point(_uvOffset.X, _uvOffset.Y + iHeight);
            auvs[3] = new Point(_uvOffset.X + iWidth, _uvOffset.Y + iHeight);

            return auvs;
        }
    }
}
