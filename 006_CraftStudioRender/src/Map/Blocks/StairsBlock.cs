/*
 * Builds the mesh for a stairs block whose lower half (Y from -0.5 to 0) spans the full Z depth
 * and whose upper half (Y from 0 to 0.5) covers only Z from -0.5 to 0. The constructor fills ten
 * quads with corner positions and normals, then applies texture coordinates. The static helpers
 * size each quad's texture rectangle to match that face's real extent, so faces covering half a
 * block in one or both directions get half-tile strips.
 */
namespace CraftStudio.Render.Map.Blocks {
    using CraftStudioCommon.ProjectData;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// The block block is used for drawing block decors in the level editor.
    /// </summary>
    public class StairsBlock : BaseBlock {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_blockType" />
        /// <param name="_uiTileSize" />
        /// <param name="_vTileSetSize" />
        public StairsBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize) {
            // A 16-pixel tile gives a block one world unit across, the same scale as the other
            // block shapes.
            float blockSize = _uiTileSize * 0.0625f;

            // The arrays must be sized for the Stairs shape before any quad index below is filled;
            // indices 0 to 9 must stay within that count.
            this.BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Stairs]);

            // v5 to v12 sit at Y = 0 or Z = 0, the mid-planes where the step turns; the other
            // corners lie on the outer box.
            Vector3 v1 = new Vector3(-0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 v2 = new Vector3(0.5f, 0.5f, -0.5f) * blockSize;
            Vector3 v3 = new Vector3(0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 v4 = new Vector3(-0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 v5 = new Vector3(0.5f, 0f, 0.5f) * blockSize;
            Vector3 v6 = new Vector3(-0.5f, 0f, 0.5f) * blockSize;
            Vector3 v7 = new Vector3(0.5f, 0f, -0.5f) * blockSize;
            Vector3 v8 = new Vector3(-0.5f, 0f, -0.5f) * blockSize;
            Vector3 v9 = new Vector3(0.5f, 0f, 0f) * blockSize;
            Vector3 v10 = new Vector3(-0.5f, 0f, 0f) * blockSize;
            Vector3 v11 = new Vector3(0.5f, 0.5f, 0f) * blockSize;
            Vector3 v12 = new Vector3(-0.5f, 0.5f, 0f) * blockSize;
            Vector3 v13 = new Vector3(-0.5f, -0.5f, 0.5f) * blockSize;
            Vector3 v14 = new Vector3(0.5f, -0.5f, 0.5f) * blockSize;

            // Quads 0 and 5 are full faces, 1 and 2 are the two risers, 3 and 6 the lower side
            // halves, 4 and 7 the upper side quarters, and 8 and 9 the two treads.
            this.SetupQuadPositions(0, v1, v2, v3, v4);
            this.SetupQuadPositions(1, v5, v6, v13, v14);
            this.SetupQuadPositions(2, v11, v12, v10, v9);
            this.SetupQuadPositions(3, v7, v5, v14, v3);
            this.SetupQuadPositions(4, v2, v11, v9, v7);
            this.SetupQuadPositions(5, v14, v13, v4, v3);
            this.SetupQuadPositions(6, v6, v8, v4, v13);
            this.SetupQuadPositions(7, v12, v1, v8, v10);
            this.SetupQuadPositions(8, v9, v10, v6, v5);
            this.SetupQuadPositions(9, v2, v1, v12, v11);

            // Paired quads share a normal, such as 1 and 2 facing +Z and 8 and 9 facing +Y,
            // because they face the same way at different depths.
            this.SetupQuadNormal(0, -Vector3.UnitZ);
            this.SetupQuadNormal(1, Vector3.UnitZ);
            this.SetupQuadNormal(2, Vector3.UnitZ);
            this.SetupQuadNormal(3, Vector3.UnitX);
            this.SetupQuadNormal(4, Vector3.UnitX);
            this.SetupQuadNormal(5, -Vector3.UnitY);
            this.SetupQuadNormal(6, -Vector3.UnitX);
            this.SetupQuadNormal(7, -Vector3.UnitX);
            this.SetupQuadNormal(8, Vector3.UnitY);
            this.SetupQuadNormal(9, Vector3.UnitY);

            this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;

            switch (_iQuad) {
                // These quads cover a full block in one direction but half in the other, so only
                // their texture height is halved.
                case 1:
                case 2:
                case 3:
                case 6:
                case 8:
                case 9:
                    height = (ushort)(_uiTileSize / 2);
                    break;
                // Quads 4 and 7, the upper side faces, cover half a block in both directions; with
                // a 16-pixel tile their rectangle is 8 by 8 and the center is the offset plus (4,
                // 4).
                case 4:
                case 7:
                    width = (ushort)(_uiTileSize / 2);
                    height = (ushort)(_uiTileSize / 2);
                    break;
            }

            return new Point(_uvOffset.X + width / 2,
                             _uvOffset.Y + height / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize) {
            Point[] uv = new Point[4];
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;

            // The cases here must stay the same as those in GetUVCenter, so a quad's center lies
            // inside its own rectangle.
            switch (_iQuad) {
                case 1:
                case 2:
                case 3:
                case 6:
                case 8:
                case 9:
                    height = (ushort)(_uiTileSize / 2);
                    break;
                case 4:
                case 7:
                    width = (ushort)(_uiTileSize / 2);
                    height = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners go top-right, top-left, bottom-left, bottom-right, in the same order as each
            // quad's positions in the constructor.
            uv[0] = new Point(_uvOffset.X + width, _uvOffset.Y);
            uv[1] = new Point(_uvOffset.X, _uvOffset.Y);
            uv[2] = new Point(_uvOffset.X, _uvOffset.Y + height);
            uv[3] = new Point(_uvOffset.X + width, _uvOffset.Y + height);

            return uv;
        }
    }
}
