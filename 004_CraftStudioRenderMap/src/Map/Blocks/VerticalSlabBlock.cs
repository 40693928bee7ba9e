/*
 * Builds a slab that fills the full width and height but only the -Z half (z from -0.5 to 0), as
 * six quads. The constructor places the corners, sets the normals and then calls SetupQuadUVs. The
 * static methods give each quad a tile-set rectangle sized to its face, and a centre point.
 */
using CraftStudio.Render.Maths;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map.Blocks
{
    public class VerticalSlabBlock : BaseBlock
    {
        public VerticalSlabBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
        {
            // A 16-pixel tile gives 1.0, so the slab is 1 unit wide and tall and 0.5 deep.
            float fQuadSize = _uiTileSize / 16.0f;

            // The Cube layout entry is used because the slab has the same six faces as a cube.
            BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Cube]);

            Vector3 v000 = new Vector3(-0.5f, 0.5f, -0.5f) * fQuadSize;
            Vector3 v100 = new Vector3(0.5f, 0.5f, -0.5f) * fQuadSize;
            Vector3 v110 = new Vector3(0.5f, -0.5f, -0.5f) * fQuadSize;
            Vector3 v010 = new Vector3(-0.5f, -0.5f, -0.5f) * fQuadSize;
            // These four corners sit on z = 0, the plane that cuts the cube in half.
            Vector3 v101 = new Vector3(0.5f, 0.5f, 0.0f) * fQuadSize;
            Vector3 v001 = new Vector3(-0.5f, 0.5f, 0.0f) * fQuadSize;
            Vector3 v011 = new Vector3(-0.5f, -0.5f, 0.0f) * fQuadSize;
            Vector3 v111 = new Vector3(0.5f, -0.5f, 0.0f) * fQuadSize;

            // Quad 0 is the z = 0 face with normal +Z and quad 1 the -Z face. Quads 2 and 4 are
            // the narrow sides; quads 3 and 5 are the narrow bottom and top.
            SetupQuadPositions(0, new Vector3[] { v101, v001, v011, v111 });
            SetupQuadPositions(1, new Vector3[] { v000, v100, v110, v010 });
            SetupQuadPositions(2, new Vector3[] { v100, v101, v111, v110 });
            SetupQuadPositions(3, new Vector3[] { v111, v011, v010, v110 });
            SetupQuadPositions(4, new Vector3[] { v001, v000, v010, v011 });
            SetupQuadPositions(5, new Vector3[] { v100, v000, v001, v101 });

            SetupQuadNormal(0, Vector3.UnitZ);
            SetupQuadNormal(1, -Vector3.UnitZ);
            SetupQuadNormal(2, Vector3.UnitX);
            SetupQuadNormal(3, -Vector3.UnitY);
            SetupQuadNormal(4, -Vector3.UnitX);
            SetupQuadNormal(5, Vector3.UnitY);

            SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
        }

        public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            // The quad index is ignored, so every quad gets a point a quarter tile across and half
            // a tile down. For example, offset (0, 0) with a 16-pixel tile gives (4, 8), the
            // middle of the half-width rectangle used by quads 2 and 4.
            return new Point(_uvOffset.X + _uiTileSize / 4, _uvOffset.Y + _uiTileSize / 2);
        }

        public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
        {
            Point[] aPoints = new Point[4];

            ushort uWidth = _uiTileSize;
            ushort uHeight = _uiTileSize;

            // The halved depth becomes half width on the side quads and half height on the bottom
            // and top. Quads 0 and 1, and any other index, keep the full tile; for example, quad 3
            // with a 16-pixel tile spans 16×8.
            switch (_iQuad)
            {
                case 2:
                case 4:
                    uWidth = (ushort)(_uiTileSize / 2);
                    break;
                case 3:
                case 5:
                    uHeight = (ushort)(_uiTileSize / 2);
                    break;
            }

            aPoints[0] = new Point(_uvOffset.X + uWidth, _uvOffset.Y);
            aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
            aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + uHeight);
            aPoints[3] = new Point(_uvOffset.X + uWidth, _uvOffset.Y + uHeight);

            return aPoints;
        }
    }
}
