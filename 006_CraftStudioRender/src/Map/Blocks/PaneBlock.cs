/*
 * Builds the mesh for a thin pane block: a box spanning the full block in X and Y but only a
 * quarter of it in Z. The constructor sizes the quad arrays, fills six quads with corner positions
 * and then normals, and finishes with SetupQuadUVs. The static helpers give the texture rectangle
 * of a quad from its tile offset, with narrower strips for the four edge faces.
 */
namespace CraftStudio.Render.Map.Blocks {
    using CraftStudioCommon.ProjectData;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The block block is used for drawing block decors in the level editor.
    /// </summary>
    public class PaneBlock : BaseBlock {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_blockType" />
        /// <param name="_uiTileSize" />
        /// <param name="_vTileSetSize" />
        public PaneBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize) {
            // Scale from tile pixels to world units is one sixteenth, so a 16-pixel tile gives a
            // 1-unit block and a 32-pixel tile a 2-unit block.
            float blockSize = _uiTileSize * 0.0625f;

            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Pane]);

            Vector3 v4 = new Vector3(-0.5f, 0.5f, -0.125f) * blockSize;
            Vector3 v5 = new Vector3(0.5f, 0.5f, -0.125f) * blockSize;
            Vector3 v6 = new Vector3(0.5f, -0.5f, -0.125f) * blockSize;
            Vector3 v7 = new Vector3(-0.5f, -0.5f, -0.125f) * blockSize;
            Vector3 v3 = new Vector3(0.5f, 0.5f, 0.125f) * blockSize;
            Vector3 v2 = new Vector3(-0.5f, 0.5f, 0.125f) * blockSize;
            Vector3 v1 = new Vector3(-0.5f, -0.5f, 0.125f) * blockSize;
            Vector3 v8 = new Vector3(0.5f, -0.5f, 0.125f) * blockSize;

            // Each quad lists its corners as top-right, top-left, bottom-left, bottom-right when
            // seen from outside, the same order GetUVPoints uses for texture corners.
            this.SetupQuadPositions(0, v3, v2, v1, v8);
            this.SetupQuadPositions(1, v4, v5, v6, v7);
            this.SetupQuadPositions(2, v5, v3, v8, v6);
            this.SetupQuadPositions(3, v8, v1, v7, v6);
            this.SetupQuadPositions(4, v2, v4, v7, v1);
            this.SetupQuadPositions(5, v5, v4, v2, v3);

            // Quad indices must match those in the position calls above: 0 and 1 are the large
            // faces, 2 and 4 the X edges, 3 and 5 the Y edges.
            this.SetupQuadNormal(0, Vector3.UnitZ);
            this.SetupQuadNormal(1, -Vector3.UnitZ);
            this.SetupQuadNormal(2, Vector3.UnitX);
            this.SetupQuadNormal(3, -Vector3.UnitY);
            this.SetupQuadNormal(4, -Vector3.UnitX);
            this.SetupQuadNormal(5, Vector3.UnitY);

            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;

            switch (_iQuad) {
                case 2:
                case 4:
                    // The X edge faces are only as deep as the pane, a quarter of the block, so
                    // their texture strip is a quarter tile wide; integer division truncates, so a
                    // 30-pixel tile gives 7.
                    width = (ushort)(_uiTileSize / 4);
                    break;
                case 3:
                case 5:
                    height = (ushort)(_uiTileSize / 4);
                    break;
            }

            // For a 32-pixel tile at offset (64, 0), quad 2 is 8 by 32 pixels, so its center is
            // (68, 16).
            return new Point(_uvOffset.X + width / 2,
                             _uvOffset.Y + height / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            Point[] uv = new Point[4];
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;

            switch (_iQuad) {
                case 2:
                case 4:
                    width = (ushort)(_uiTileSize / 4);
                    break;
                case 3:
                case 5:
                    height = (ushort)(_uiTileSize / 4);
                    break;
            }

            // Texture Y grows downward, so the first two points are the top edge and the last two
            // the bottom edge.
            uv[0] = new Point(_uvOffset.X + width, _uvOffset.Y);
            uv[1] = new Point(_uvOffset.X, _uvOffset.Y);
            uv[2] = new Point(_uvOffset.X, _uvOffset.Y + height);
            uv[3] = new Point(_uvOffset.X + width, _uvOffset.Y + height);

            return uv;
        }
    }
}
