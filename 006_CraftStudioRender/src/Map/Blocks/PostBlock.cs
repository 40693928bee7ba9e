/*
 * Builds the mesh of a post-shaped block: a box half a tile wide and deep and one tile tall,
 * centred on the origin. The constructor sizes the quad arrays for the post shape, then gives each
 * quad its corner positions and outward normal, then sets its UVs. The two static helpers describe
 * one quad's texture region and its centre: half a tile wide, full height for side faces, and half
 * height for top and bottom.
 */
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
    public class PostBlock : BaseBlock
    {
        public PostBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // Tile size is in pixels; multiplying by 0.0625 (1/16) turns it into world units, so a
            // 16-pixel tile makes a one-unit block and a 32-pixel tile a two-unit block.
            float fTileSize = _uiTileSize * 0.0625f;

            // Must run before the Setup calls below, which fill the arrays it allocates.
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Post]);

            // Corners sit at ±0.25 on X and Z and ±0.5 on Y. The back corners mirror X, so "left"
            // is at +0.25, which is the viewer's left when looking from behind.
            Vector3 vTopFrontLeft = new Vector3(-0.25f, 0.5f, -0.25f) * fTileSize;
            Vector3 vTopFrontRight = new Vector3(0.25f, 0.5f, -0.25f) * fTileSize;
            Vector3 vBottomFrontRight = new Vector3(0.25f, -0.5f, -0.25f) * fTileSize;
            Vector3 vBottomFrontLeft = new Vector3(-0.25f, -0.5f, -0.25f) * fTileSize;
            Vector3 vTopBackLeft = new Vector3(0.25f, 0.5f, 0.25f) * fTileSize;
            Vector3 vTopBackRight = new Vector3(-0.25f, 0.5f, 0.25f) * fTileSize;
            Vector3 vBottomBackRight = new Vector3(-0.25f, -0.5f, 0.25f) * fTileSize;
            Vector3 vBottomBackLeft = new Vector3(0.25f, -0.5f, 0.25f) * fTileSize;

            // Side quads list corners top-left, top-right, bottom-right, bottom-left as seen from
            // outside. Top and bottom use a different order.
            SetupQuadPositions((int)BlockQuadType.Back, new Vector3[] { vTopBackLeft, vTopBackRight, vBottomBackRight, vBottomBackLeft });
            SetupQuadPositions((int)BlockQuadType.Front, new Vector3[] { vTopFrontLeft, vTopFrontRight, vBottomFrontRight, vBottomFrontLeft });
            SetupQuadPositions((int)BlockQuadType.Right, new Vector3[] { vTopFrontRight, vTopBackLeft, vBottomBackLeft, vBottomFrontRight });
            SetupQuadPositions((int)BlockQuadType.Bottom, new Vector3[] { vBottomBackLeft, vBottomBackRight, vBottomFrontLeft, vBottomFrontRight });
            SetupQuadPositions((int)BlockQuadType.Left, new Vector3[] { vTopBackRight, vTopFrontLeft, vBottomFrontLeft, vBottomBackRight });
            SetupQuadPositions((int)BlockQuadType.Top, new Vector3[] { vTopFrontRight, vTopFrontLeft, vTopBackRight, vTopBackLeft });

            // Each normal points outward along the axis its quad faces.
            SetupQuadNormal((int)BlockQuadType.Back, Vector3.UnitZ);
            SetupQuadNormal((int)BlockQuadType.Front, -Vector3.UnitZ);
            SetupQuadNormal((int)BlockQuadType.Right, Vector3.UnitX);
            SetupQuadNormal((int)BlockQuadType.Bottom, -Vector3.UnitY);
            SetupQuadNormal((int)BlockQuadType.Left, -Vector3.UnitX);
            SetupQuadNormal((int)BlockQuadType.Top, Vector3.UnitY);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        // Gets the center of block.
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // The center of the region GetUVPoints gives: a quarter tile in, and half the tile down
            // for the full-height side faces or a quarter for top and bottom; for a 16 tile that is
            // offset + (4, 8), or (4, 4).
            return new Point(_uvOffset.X + (ushort)(_uiTileSize / 4), _uvOffset.Y + (((BlockQuadType)_iQuad == BlockQuadType.Bottom || (BlockQuadType)_iQuad == BlockQuadType.Top) ? _uiTileSize / 4 : _uiTileSize / 2));
        }

        // Returns UVs of the points on the block.
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] aPoints = new Point[4];

            // The region is half a tile wide, matching the post's half-width faces, and a full
            // tile high for side faces.
            ushort fOffsetX = (ushort)(_uiTileSize / 2);
            ushort fOffsetY = _uiTileSize;

            switch ((BlockQuadType)_iQuad)
            {
                case BlockQuadType.Bottom:
                case BlockQuadType.Top:
                    {
                        // Top and bottom faces are half a tile square, so their region is only
                        // half a tile high.
                        fOffsetY = (ushort)(_uiTileSize / 2);
                        break;
                    }
            }

            // Points run top-right, top-left, bottom-left, bottom-right. For example, offset
            // (32,0) with a 16 tile gives (40,0), (32,0), (32,16), (40,16).
            aPoints[0] = new Point(_uvOffset.X + fOffsetX, _uvOffset.Y);
            aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
            aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + fOffsetY);
            aPoints[3] = new Point(_uvOffset.X + fOffsetX, _uvOffset.Y + fOffsetY);

            return aPoints;
        }
    }
}
