using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Holds values for a Post Block.
    /// </summary>
    public class PostBlock : BaseBlock
    {
        #region Constructor

        public PostBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // The post is half a unit square in X and Z (±0.25) and full height in Y, so every
            // side face is half as wide as it is tall.
            float fUnitSize = (float)_uiTileSize / 16;

            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Post]);
            
            #region Build Positions
            Vector3 v00 = (new Vector3(-0.25f, 0.5f, -0.25f)) * fUnitSize;
            Vector3 v01 = (new Vector3(0.25f, 0.5f, -0.25f)) * fUnitSize;
            Vector3 v02 = (new Vector3(0.25f, -0.5f, -0.25f)) * fUnitSize;
            Vector3 v03 = (new Vector3(-0.25f, -0.5f, -0.25f)) * fUnitSize;

            Vector3 v10 = (new Vector3(0.25f, 0.5f, 0.25f)) * fUnitSize;
            Vector3 v11 = (new Vector3(-0.25f, 0.5f, 0.25f)) * fUnitSize;
            Vector3 v12 = (new Vector3(-0.25f, -0.5f, 0.25f)) * fUnitSize;
            Vector3 v13 = (new Vector3(0.25f, -0.5f, 0.25f)) * fUnitSize;

            // The quad layout copies PaneBlock, using the same indices and normals, with only the
            // vertex extents different.
            SetupQuadPositions(0, new Vector3[] { v10, v11, v12, v13 });
            SetupQuadPositions(1, new Vector3[] { v00, v01, v02, v03 });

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
            // The centre of the region GetUVPoints gives: half the tile wide, and full height for
            // the side faces or half height for the end caps (quads 3 and 5). For a 16 pixel tile
            // that is (4, 8), or (4, 4) for the caps.
            return new Point(_uvOffset.X + _uiTileSize / 4, _uvOffset.Y + ((_iQuad == 3 || _iQuad == 5) ? _uiTileSize / 4 : _uiTileSize / 2));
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

            // All faces sample half the tile width. Only the end caps, quads 3 and 5, are also
            // half tall, since they are square.
            ushort sizeX = (ushort)(_uiTileSize / 2);
            ushort sizeY = _uiTileSize;

            switch (_iQuad)
            {
                case 3:
                case 5:
                    sizeY = (ushort)(_uiTileSize / 2);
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
