using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CraftStudio.Render.Map.Blocks
{
    /// <summary>
    /// Atomic element of a horizontal slab block. Occupieds 6 quads.
    /// </summary>
    public class HorizontalSlabBlock : BaseBlock
    {
        #region IMPLEMENTATION

        /// <summary>
        /// Bottom half of a cube (Y from -0.5 to 0). It uses the Cube quad count, so it has six
        /// quads.
        /// </summary>
        public HorizontalSlabBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            float blockSize = _uiTileSize / 16.0f;
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Cube]);
            // Points named p5 and p6 here sit at the opposite X to the same names in other blocks.
            // The quad corner orders below rely on this layout.
            Vector3 p0 = new Vector3(-0.5f, 0.0f, -0.5f) * blockSize;
            Vector3 p1 = new Vector3(0.5f, 0.0f, -0.5f) * blockSize;
            Vector3 p2 = new Vector3(0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 p3 = new Vector3(-0.5f, -0.5f, -0.5f) * blockSize;
            Vector3 p6 = new Vector3(0.5f, 0.0f, 0.5f) * blockSize;
            Vector3 p5 = new Vector3(-0.5f, 0.0f, 0.5f) * blockSize;
            Vector3 p4 = new Vector3(-0.5f, -0.5f, 0.5f) * blockSize;
            Vector3 p7 = new Vector3(0.5f, -0.5f, 0.5f) * blockSize;

            SetupQuadPositions(0, new Vector3[] { p6, p5, p4, p7 });
            SetupQuadPositions(1, new Vector3[] { p0, p1, p2, p3 });
            SetupQuadPositions(2, new Vector3[] { p1, p6, p7, p2 });
            SetupQuadPositions(3, new Vector3[] { p7, p4, p3, p2 });
            SetupQuadPositions(4, new Vector3[] { p5, p0, p3, p4 });
            SetupQuadPositions(5, new Vector3[] { p1, p0, p5, p6 });

            SetupQuadNormal(0, Vector3.UnitZ);
            SetupQuadNormal(1, -Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitY);
            SetupQuadNormal(4, -Vector3.UnitX);
            SetupQuadNormal(5, Vector3.UnitY);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        /// <summary>
        /// Get the center of the UV for a quad.
        /// </summary>
        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // The centre is a quarter tile down, matching the half-height side faces; quads 3 and
            // 5 use a full tile, so theirs is half a tile down.
            return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + ((_iQuad == 3 || _iQuad == 5) ? _uiTileSize / 2 : _uiTileSize / 4));
        }

        /// <summary>
        /// Get the coordinate for each point of the UV for a quad.
        /// </summary>
        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] aPoints = new Point[4];
            ushort width = _uiTileSize;
            ushort height = _uiTileSize;
            switch (_iQuad)
            {
                // Side faces are half a tile tall. Top and bottom faces (3 and 5) keep the full
                // tile.
                case 0: case 1: case 2: case 4: { height = (ushort)(_uiTileSize / 2); break; }
            }
            aPoints[0] = new Point(_uvOffset.X + width, _uvOffset.Y);
            aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
            aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + height);
            aPoints[3] = new Point(_uvOffset.X + width, _uvOffset.Y + height);
            return aPoints;
        }

        #endregion
    }
}
