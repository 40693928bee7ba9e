/*
 * Builds the mesh of a pane: a slab one block wide and tall but only a quarter block deep (z from
 * -0.125 to 0.125). The constructor defines eight corners once and builds two broad faces and four
 * narrow edge faces from them, each with an axis normal, then passes UV work to the base class.
 * The static methods shrink the texture area of the narrow faces to a quarter tile to match their
 * thickness.
 */
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Holds values for a Pane Block.
    /// </summary>
    public class PaneBlock : BaseBlock
    {
        #region Constructor

        public PaneBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            float fUnitSize = (float)_uiTileSize / 16;

            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Pane]);
            
            #region Build Positions
            Vector3 v00 = (new Vector3(-0.5f, 0.5f, -0.125f)) * fUnitSize;
            Vector3 v01 = (new Vector3(0.5f, 0.5f, -0.125f)) * fUnitSize;
            Vector3 v02 = (new Vector3(0.5f, -0.5f, -0.125f)) * fUnitSize;
            Vector3 v03 = (new Vector3(-0.5f, -0.5f, -0.125f)) * fUnitSize;

            Vector3 v10 = (new Vector3(0.5f, 0.5f, 0.125f)) * fUnitSize;
            Vector3 v11 = (new Vector3(-0.5f, 0.5f, 0.125f)) * fUnitSize;
            Vector3 v12 = (new Vector3(-0.5f, -0.5f, 0.125f)) * fUnitSize;
            Vector3 v13 = (new Vector3(0.5f, -0.5f, 0.125f)) * fUnitSize;

            // Quad 0 is the +Z face, built from the back corners, and quad 1 is the -Z face, built
            // from the front corners.
            SetupQuadPositions(0, new Vector3[] { v10, v11, v12, v13 });
            SetupQuadPositions(1, new Vector3[] { v00, v01, v02, v03 });

            // Edge faces reuse corners of both broad faces: quad 2 is the x = 0.5 edge, 3 the
            // bottom, 4 the x = -0.5 edge and 5 the top.
            SetupQuadPositions(2, new Vector3[] { v01, v10, v13, v02 });
            SetupQuadPositions(3, new Vector3[] { v13, v12, v03, v02 });
            SetupQuadPositions(4, new Vector3[] { v11, v00, v03, v12 });
            SetupQuadPositions(5, new Vector3[] { v01, v00, v11, v10 });

            #endregion

            #region Build Normals
            SetupQuadNormal(0, Vector3.UnitZ);
            SetupQuadNormal(1, -Vector3.UnitZ);

            SetupQuadNormal(2, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitY);
            SetupQuadNormal(4, -Vector3.UnitX);
            SetupQuadNormal(5, Vector3.UnitY);
        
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
            ushort sizeX = _uiTileSize;
            ushort sizeY = _uiTileSize;

            switch (_iQuad)
            {
                case 2:
                case 4:
                    // Side edges are thin across and full height; for tile 16 that is 4 by 16,
                    // centred at offset + (2, 8).
                    sizeX = (ushort)(_uiTileSize / 4);
                    break;
                case 3:
                case 5:
                    // Top and bottom edges are full width and thin down; tile 16 gives 16 by 4,
                    // centred at offset + (8, 2).
                    sizeY = (ushort)(_uiTileSize / 4);
                    break;
            }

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

            switch (_iQuad)
            {
                case 2:
                case 4:
                    // Must match GetUVCenter's table. With tile 16 and offset (0, 0), quad 2 gives
                    // (4, 0), (0, 0), (0, 16), (4, 16); a tile size that is not a multiple of 4
                    // rounds down, so 18 gives a width of 4.
                    sizeX = (ushort)(_uiTileSize / 4);
                    break;
                case 3:
                case 5:
                    sizeY = (ushort)(_uiTileSize / 4);
                    break;
            }

            points[0] = new Point(_uvOffset.X + sizeX, _uvOffset.Y);
            points[1] = new Point(_uvOffset.X, _uvOffset.Y);
            points[2] = new Point(_uvOffset.X, _uvOffset.Y + sizeY);
            points[3] = new Point(_uvOffset.X + sizeX, _uvOffset.Y + sizeY);

            return points;
        }
        #endregion
    }
}
