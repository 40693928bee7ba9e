/*
 * Builds the mesh of an outer slope corner: a pyramid with a square base at y = -0.5 and its apex
 * at the top of one corner, (0.5, 0.5, -0.5). Four triangular faces are stored as quads whose
 * first two corners are both the apex, and a fifth quad is the square base. Two of the triangles
 * stand in the block's walls and two slope. The static UV methods give the sloped ones a taller
 * texture area to match their greater length.
 */
using Microsoft.Xna.Framework;
using System;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Holds values for a Slope Corner block.
    /// </summary>
    public class SlopeCornerBlock : BaseBlock
    {
        #region Constructor

        public SlopeCornerBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            float fUnitSize = (float)_uiTileSize / 16;

            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.OuterCorner]);

            #region Build Positions
            Vector3 v00 = new Vector3(0.5f, 0.5f, -0.5f) * fUnitSize;
            Vector3 v01 = new Vector3(0.5f, -0.5f, -0.5f) * fUnitSize;
            Vector3 v02 = new Vector3(-0.5f, -0.5f, -0.5f) * fUnitSize;
            Vector3 v03 = new Vector3(-0.5f, -0.5f, 0.5f) * fUnitSize;
            Vector3 v04 = new Vector3(0.5f, -0.5f, 0.5f) * fUnitSize;

            // Repeating v00 collapses each quad to a triangle; quads 0 and 3 lie in the x = 0.5
            // and z = -0.5 walls, and quads 1 and 2 are the slopes.
            SetupQuadPositions(0, new Vector3[] { v00, v00, v04, v01 });
            SetupQuadPositions(1, new Vector3[] { v00, v00, v03, v04 });
            SetupQuadPositions(2, new Vector3[] { v00, v00, v02, v03 });
            SetupQuadPositions(3, new Vector3[] { v00, v00, v01, v02 });
            SetupQuadPositions(4, new Vector3[] { v03, v02, v01, v04 });
            #endregion

            #region Build Normals
            SetupQuadNormal(0, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitZ);
            SetupQuadNormal(4, -Vector3.UnitY);

            // This normal is perpendicular to slope 1's edges from the apex, (0, -1, 1) and (-1,
            // -1, 1), since both dot products are zero. Normalize scales it to about (0, 0.707,
            // 0.707) so it is unit length like the axis normals.
            Vector3 normal1 = new Vector3(0, 1, 1);
            normal1.Normalize();
            SetupQuadNormal(1, normal1);

            // This normal is perpendicular to slope 2's apex edges (-1, -1, 0) and (-1, -1, 1).
            Vector3 normal2 = new Vector3(-1, 1, 0);
            normal2.Normalize();
            SetupQuadNormal(2, normal2);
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
            ushort sizeY = _uiTileSize;

            // Every face is centred on the area GetUVPoints gives: the full tile, or for the sloped
            // faces 1 and 2 an area 1.4 tiles tall.
            if (_iQuad == 1 || _iQuad == 2)
                sizeY = (ushort)(_uiTileSize * 1.4f);

            // For tile 16, sizeY is (ushort)22.4 = 22, so quads 1 and 2 return offset + (8, 11)
            // and the others return offset + (8, 8).
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + sizeY / 2);
        }

        /// <summary>
        /// Determines the used UV Points for any sub square in the slope block.
        /// </summary>
        /// <param name="_iQuad"></param>
        /// <param name="_uvOffset"></param>
        /// <param name="_uiTileSize"></param>
        /// <returns></returns>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] points = new Point[4];

            // The 1.4 factor follows slope length: from the apex to each slope's base edge is √2,
            // about 1.41 units, while the wall triangles are 1 unit tall.
            switch (_iQuad)
            {
                case 0:
                    // Each triangle case repeats one point (entries 1 and 2), leaving three
                    // distinct corners; quad 0 puts its lone top corner at the top-right.
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[2] = new Point(_uvOffset.X , _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;

                case 1:
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    // The base edge sits at tile size plus the truncated 0.4 part: 16 + (int)6.4 =
                    // 22, the same 22 that GetUVCenter gets from 16 × 1.4.
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    break;
                
                case 2:
                    // Slope 2 puts its top corner at the top-left instead of the top-right.
                    points[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + (_uiTileSize + (int)(_uiTileSize * 0.4f)));
                    break;

                case 3:
                    // Quad 3 mirrors quad 0, with the top corner at the top-left, within a single
                    // tile.
                    points[0] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;

                default:
                    // Quad 4, the square base, and any index outside 0 to 3 get the full tile in
                    // the same corner order as the rectangular blocks.
                    points[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
                    points[1] = new Point(_uvOffset.X, _uvOffset.Y);
                    points[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
                    points[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
                    break;
            }

            return points;
        }
        #endregion

    }
}
