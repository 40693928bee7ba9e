/*
 * Builds the mesh of an inverted stairs block. The upper half is full, while the lower half fills
 * only the front in depth (z from -0.5 to 0), leaving a notch under the back. The constructor
 * fills ten quads with corner positions and an axis normal each, then passes UV work to the base
 * class. The two static methods share one table of per-quad texture sizes, so the centre returns
 * the middle of the rectangle the points give for the same arguments.
 */
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Holds values for an Inverted Stairs block.
    /// </summary>
    public class InvertedStairsBlock : BaseBlock
    {
        #region Constructor

        public InvertedStairsBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Corners are written on a unit cube from -0.5 to 0.5 and scaled by this factor, so a
            // tile size of 16 gives a block one unit wide; the float division makes 24 give 1.5
            // rather than truncating.
            float fUnitSize = (float)_uiTileSize / 16;

            // Runs first, sized by this shape's entry in the quad-count table; each quad index 0
            // to 9 set below has to fall within that count.
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.InvertedStairs]);
            
            #region Build Positions

            // Full front is 0
            Vector3 v00 = (new Vector3(-0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v01 = (new Vector3(0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v02 = (new Vector3(0.5f, -0.5f, -0.5f)) * fUnitSize;
            Vector3 v03 = (new Vector3(-0.5f, -0.5f, -0.5f)) * fUnitSize;

            // Back upper 1
            Vector3 v10 = (new Vector3(0.5f, 0.5f, 0.5f)) * fUnitSize;
            Vector3 v11 = (new Vector3(-0.5f, 0.5f, 0.5f)) * fUnitSize;
            // The back face stops at y = 0 because the block is cut away below it; quads 2 and 8
            // close that gap instead.
            Vector3 v12 = (new Vector3(-0.5f, 0, 0.5f)) * fUnitSize;
            Vector3 v13 = (new Vector3(0.5f, 0, 0.5f)) * fUnitSize;

            // Step back 2
            Vector3 v20 = (new Vector3(0.5f, 0, 0f)) * fUnitSize;
            // This riser sits at z = 0, the middle of the block, and spans only the lower half.
            Vector3 v21 = (new Vector3(-0.5f, 0, 0f)) * fUnitSize;
            Vector3 v22 = (new Vector3(-0.5f, -0.5f, 0f)) * fUnitSize;
            Vector3 v23 = (new Vector3(0.5f, -0.5f, 0f)) * fUnitSize;

            // Right upper 3
            Vector3 v30 = (new Vector3(0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v31 = (new Vector3(0.5f, 0.5f, 0.5f)) * fUnitSize;
            Vector3 v32 = (new Vector3(0.5f, 0, 0.5f)) * fUnitSize;
            Vector3 v33 = (new Vector3(0.5f, 0, -0.5f)) * fUnitSize;

            // Right lower 4
            Vector3 v40 = (new Vector3(0.5f, 0, -0.5f)) * fUnitSize;
            // Lower side faces 4 and 7 cover only z from -0.5 to 0 and y from -0.5 to 0, a quarter
            // of a full side, which is why their texture area is halved both ways.
            Vector3 v41 = (new Vector3(0.5f, 0, 0)) * fUnitSize;
            Vector3 v42 = (new Vector3(0.5f, -0.5f, 0)) * fUnitSize;
            Vector3 v43 = (new Vector3(0.5f, -0.5f, -0.5f)) * fUnitSize;

            // Top 5
            Vector3 v50 = (new Vector3(0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v51 = (new Vector3(-0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v52 = (new Vector3(-0.5f, 0.5f, 0.5f)) * fUnitSize;
            Vector3 v53 = (new Vector3(0.5f, 0.5f, 0.5f)) * fUnitSize;

            // Left upper 6
            Vector3 v60 = (new Vector3(-0.5f, 0.5f, 0.5f)) * fUnitSize;
            Vector3 v61 = (new Vector3(-0.5f, 0.5f, -0.5f)) * fUnitSize;
            Vector3 v62 = (new Vector3(-0.5f, 0, -0.5f)) * fUnitSize;
            Vector3 v63 = (new Vector3(-0.5f, 0, 0.5f)) * fUnitSize;

            // Left lower 7
            Vector3 v70 = (new Vector3(-0.5f, 0, 0)) * fUnitSize;
            Vector3 v71 = (new Vector3(-0.5f, 0, -0.5f)) * fUnitSize;
            Vector3 v72 = (new Vector3(-0.5f, -0.5f, -0.5f)) * fUnitSize;
            Vector3 v73 = (new Vector3(-0.5f, -0.5f, 0)) * fUnitSize;

            // Step bottom 8
            Vector3 v80 = (new Vector3(0.5f, 0, 0.5f)) * fUnitSize;
            // Underside of the overhang at y = 0 over the back half (z 0 to 0.5), facing down into
            // the notch.
            Vector3 v81 = (new Vector3(-0.5f, 0, 0.5f)) * fUnitSize;
            Vector3 v82 = (new Vector3(-0.5f, 0, 0)) * fUnitSize;
            Vector3 v83 = (new Vector3(0.5f, 0, 0)) * fUnitSize;

            // Bottom 9
            Vector3 v90 = (new Vector3(0.5f, -0.5f, 0f)) * fUnitSize;
            Vector3 v91 = (new Vector3(-0.5f, -0.5f, 0.0f)) * fUnitSize;
            Vector3 v92 = (new Vector3(-0.5f, -0.5f, -0.5f)) * fUnitSize;
            Vector3 v93 = (new Vector3(0.5f, -0.5f, -0.5f)) * fUnitSize;

            // The index passed here is the same one GetUVCenter and GetUVPoints switch on, so this
            // numbering and their case lists have to agree.
            SetupQuadPositions(0, new Vector3[] { v00, v01, v02, v03 });
            SetupQuadPositions(1, new Vector3[] { v10, v11, v12, v13 });
            SetupQuadPositions(2, new Vector3[] { v20, v21, v22, v23 });
            SetupQuadPositions(3, new Vector3[] { v30, v31, v32, v33 });
            SetupQuadPositions(4, new Vector3[] { v40, v41, v42, v43 });
            SetupQuadPositions(5, new Vector3[] { v50, v51, v52, v53 });
            SetupQuadPositions(6, new Vector3[] { v60, v61, v62, v63 });
            SetupQuadPositions(7, new Vector3[] { v70, v71, v72, v73 });
            SetupQuadPositions(8, new Vector3[] { v80, v81, v82, v83 });
            SetupQuadPositions(9, new Vector3[] { v90, v91, v92, v93 });
            #endregion

            #region Build Normals
            SetupQuadNormal(0, -Vector3.UnitZ);
            SetupQuadNormal(1, Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitZ);
            SetupQuadNormal(3, Vector3.UnitX);
            SetupQuadNormal(4, Vector3.UnitX);
            SetupQuadNormal(5, Vector3.UnitY);
            SetupQuadNormal(6, -Vector3.UnitX);
            SetupQuadNormal(7, -Vector3.UnitX);
            SetupQuadNormal(8, -Vector3.UnitY);
            SetupQuadNormal(9, -Vector3.UnitY);
            #endregion

            // Build UVs
            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        #endregion

        #region UvSetup Methods
        /// <summary>
        /// Determined the UVCenter for the side that is partial.
        /// </summary>
        /// <param name="_iQuad"></param>
        /// <param name="_uvOffset"></param>
        /// <param name="_uiTileSize"></param>
        /// <returns></returns>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // Starts at the full tile; quads 0 and 5, the full front and top, fall through the
            // switch unchanged.
            ushort sizeX = _uiTileSize;
            ushort sizeY = _uiTileSize;

            switch (_iQuad)
            { 
                case 1:
                case 2:
                case 3:
                case 9:
                case 6:
                case 8:
                    // These faces are a full block in one direction and half a block in the other.
                    sizeY = (ushort)(_uiTileSize / 2);
                    break;
                case 4:
                case 7:
                    sizeX = (ushort)(_uiTileSize / 2);
                    sizeY = (ushort)(_uiTileSize / 2);
                    break;
            }

            // For a tile of 16 and offset (32, 0), quad 4 returns (36, 4), quad 1 returns (40, 4)
            // and quad 0 returns (40, 8).
            return new Point(_uvOffset.X + sizeX / 2, _uvOffset.Y + sizeY / 2);
        }


        /// <summary>
        /// Determines the used UV Points for any sub square in the block.
        /// </summary>
        /// <param name="_iQuad"></param>
        /// <param name="_uvOffset"></param>
        /// <param name="_uiTileSize"></param>
        /// <returns></returns>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] points = new Point[4];

            ushort sizeX = _uiTileSize;
            ushort sizeY = _uiTileSize;

            // Same size table as GetUVCenter; changing one without the other moves that centre off
            // the middle of this rectangle.
            switch (_iQuad)
            {
                case 1:
                case 2:
                case 3:
                case 9:
                case 6:
                case 8:
                    sizeY = (ushort)(_uiTileSize / 2);
                    break;
                case 4:
                case 7:
                    sizeX = (ushort)(_uiTileSize / 2);
                    sizeY = (ushort)(_uiTileSize / 2);
                    break;
            }

            // Corners go top-right, top-left, bottom-left, bottom-right. For tile 16, offset (32,
            // 0) and quad 7 that is (40, 0), (32, 0), (32, 8), (40, 8); an odd tile such as 15
            // halves to 7.
            points[0] = new Point(_uvOffset.X + sizeX, _uvOffset.Y);
            points[1] = new Point(_uvOffset.X, _uvOffset.Y);
            points[2] = new Point(_uvOffset.X, _uvOffset.Y + sizeY);
            points[3] = new Point(_uvOffset.X + sizeX, _uvOffset.Y + sizeY);

            return points;
        }
        #endregion
    }
}
