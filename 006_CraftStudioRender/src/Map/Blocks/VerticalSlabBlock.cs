/*
 * Builds the mesh for a vertical slab, a block cut in half along Z so it spans Z from -0.5 to 0
 * only. The constructor fills six quads with positions and then normals, then applies texture
 * coordinates. The static helpers return a quad's texture rectangle, halving the strip for the
 * four faces that are only half a block deep.
 */
namespace CraftStudio.Render.Map.Blocks {
    using CraftStudioCommon.ProjectData;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// The block block is used for drawing block decors in the level editor.
    /// </summary>
    public class VerticalSlabBlock : BaseBlock {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_blockType" />
        /// <param name="_uiTileSize" />
        /// <param name="_vTileSetSize" />
        public VerticalSlabBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize) {
            // One sixteenth of the tile size in pixels, so a 32-pixel tile makes a block two units
            // across.
            float blockSize = _uiTileSize * 0.0625f;

            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.VerticalSlab]);

            Vector3 v1 = new Vector3(-0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 v2 = new Vector3(0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 v3 = new Vector3(0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 v8 = new Vector3(-0.5f, -0.5f, -0.5f) * blockSize;
            // v4 to v7 lie on the cut plane at Z = 0, which forms quad 0, the open face of the
            // slab.
            Vector3 v4 = new Vector3(0.5f, 0.5f, 0f) * blockSize;
            Vector3 v5 = new Vector3(-0.5f, 0.5f, 0f) * blockSize;
            Vector3 v6 = new Vector3(-0.5f, -0.5f, 0f) * blockSize;
            Vector3 v7 = new Vector3(0.5f, -0.5f, 0f) * blockSize;

            // Corners go top-right, top-left, bottom-left, bottom-right seen from outside, the
            // order GetUVPoints uses for texture corners.
            this.SetupQuadPositions(0, v4, v5, v6, v7);
            this.SetupQuadPositions(1, v1, v2, v3, v8);
            this.SetupQuadPositions(2, v2, v4, v7, v3);
            this.SetupQuadPositions(3, v7, v6, v8, v3);
            this.SetupQuadPositions(4, v5, v1, v8, v6);
            this.SetupQuadPositions(5, v2, v1, v5, v4);

            this.SetupQuadNormal(0, Vector3.UnitZ);
            this.SetupQuadNormal(1, -Vector3.UnitZ);
            this.SetupQuadNormal(2, Vector3.UnitX);
            this.SetupQuadNormal(3, -Vector3.UnitY);
            this.SetupQuadNormal(4, -Vector3.UnitX);
            this.SetupQuadNormal(5, Vector3.UnitY);

            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            // _iQuad is not used: every quad gets a point a quarter tile across and half a tile
            // down, such as the offset plus (4, 8) for a 16-pixel tile.
            return new Point(_uvOffset.X + _uiTileSize / 4,
                             _uvOffset.Y + _uiTileSize / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            Point[] uv = new Point[4];
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;

            switch (_iQuad) {
                case 2:
                case 4:
                    // Faces 2 and 4 run along the half-deep Z span, so their strip is half a tile
                    // wide; faces 3 and 5 get half a tile of height instead.
                    width = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                    height = (ushort)(_uiTileSize / 2);
                    break;
            }

            uv[0] = new Point(_uvOffset.X + width, _uvOffset.Y);
            uv[1] = new Point(_uvOffset.X, _uvOffset.Y);
            uv[2] = new Point(_uvOffset.X, _uvOffset.Y + height);
            uv[3] = new Point(_uvOffset.X + width, _uvOffset.Y + height);

            return uv;
        }
    }
}
