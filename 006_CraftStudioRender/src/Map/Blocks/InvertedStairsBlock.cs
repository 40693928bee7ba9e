/*
 * Builds the mesh of an upside-down stair block. The back face and the top face are full, and the
 * lower quarter on the +Z side is cut away, so the upper half reaches +Z while the lower half only
 * reaches the back. The constructor sets corner positions and outward normals for ten quads, then
 * calls SetupQuadUVs. The two static helpers return texture rectangles sized to each quad's share
 * of a tile face.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CraftStudio.Render.Map.Blocks
{
	public class InvertedStairsBlock : BaseBlock
	{		
		public InvertedStairsBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
		{
			// Converts tile pixels to a world half-extent of tileSize/32, so a 16-pixel tile gives
			// 0.5 and a cube from -0.5 to 0.5.
			float fHalfSize = _uiTileSize * 0.5f * 0.0625f;

			BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.InvertedStairs]);

			// Corners are unit coordinates in -1..1, where 0 marks the step's mid-planes; the b
			// and c variants are the extra points on y=0 and z=0 that outline the cut-out corner.
			Vector3 v000 = new Vector3(-1, 1, -1) * fHalfSize;
			Vector3 v100 = new Vector3(1, 1, -1) * fHalfSize;
			Vector3 v110 = new Vector3(1, -1, -1) * fHalfSize;
			Vector3 v010 = new Vector3(-1, -1, -1) * fHalfSize;
			Vector3 v101 = new Vector3(1, 0, 1) * fHalfSize;
			Vector3 v001 = new Vector3(-1, 0, 1) * fHalfSize;
			Vector3 v100b = new Vector3(1, 0, -1) * fHalfSize;
			Vector3 v000b = new Vector3(-1, 0, -1) * fHalfSize;
			Vector3 v100c = new Vector3(1, 0, 0) * fHalfSize;
			Vector3 v000c = new Vector3(-1, 0, 0) * fHalfSize;
			Vector3 v101b = new Vector3(1, 1, 1) * fHalfSize;
			Vector3 v001b = new Vector3(-1, 1, 1) * fHalfSize;
			Vector3 v001c = new Vector3(-1, -1, 0) * fHalfSize;
			Vector3 v101c = new Vector3(1, -1, 0) * fHalfSize;

			// Quads 0 and 5 are full faces, quads 1, 2, 3, 6, 8 and 9 cover half a face, and quads
			// 4 and 7 cover a quarter; the size cases in the UV helpers mirror this, so reshaping
			// a quad here needs the matching change there.
			SetupQuadPositions(0, new[] { v000, v100, v110, v010 });
			SetupQuadPositions(1, new[] { v101b, v001b, v001, v101 });
			SetupQuadPositions(2, new[] { v100c, v000c, v001c, v101c });
			SetupQuadPositions(3, new[] { v100, v101b, v101, v100b });
			SetupQuadPositions(4, new[] { v100b, v100c, v101c, v110 });
			SetupQuadPositions(5, new[] { v100, v000, v001b, v101b });
			SetupQuadPositions(6, new[] { v001b, v000, v000b, v001 });
			SetupQuadPositions(7, new[] { v000c, v000b, v010, v001c });
			SetupQuadPositions(8, new[] { v101, v001, v000c, v100c });
			SetupQuadPositions(9, new[] { v101c, v001c, v010, v110 });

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

			SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
		}		
		
		public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
		{
			ushort iWidth = _uiTileSize;
			ushort iHeight = _uiTileSize;

			// Half-height quads halve only the height, and the two quarter quads also halve the
			// width. Integer division applies: with tile 16, quad 4 is 8x8 and its centre is
			// offset+(4,4); an odd tile size drops the remainder.
			if (_iQuad == 1 || _iQuad == 2 || _iQuad == 3 || _iQuad == 6 || _iQuad == 8 || _iQuad == 9)
			{
				iHeight = (ushort)(_uiTileSize / 2);
			}
			else if (_iQuad == 4 || _iQuad == 7)
			{
				iWidth = (ushort)(_uiTileSize / 2);
				iHeight = (ushort)(_uiTileSize / 2);
			}

			return new Point(_uvOffset.X + iWidth / 2, _uvOffset.Y + iHeight / 2);
		}
		
		public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
		{
			Point[] arrUV = new Point[4];

			ushort iWidth = _uiTileSize;
			ushort iHeight = _uiTileSize;

			if (_iQuad == 1 || _iQuad == 2 || _iQuad == 3 || _iQuad == 6 || _iQuad == 8 || _iQuad == 9)
			{			
				iHeight = (ushort)(_uiTileSize / 2);
			}
			else if (_iQuad == 4 || _iQuad == 7)
			{
				iWidth = (ushort)(_uiTileSize / 2);
				iHeight = (ushort)(_uiTileSize / 2);
			}

			// Corner order is top-right, top-left, bottom-left, bottom-right, measured from the
			// offset; any quad index not listed above gets the full tile.
			arrUV[0] = new Point(_uvOffset.X + iWidth, _uvOffset.Y + 0);
			arrUV[1] = new Point(_uvOffset.X + 0, _uvOffset.Y + 0);
			arrUV[2] = new Point(_uvOffset.X + 0, _uvOffset.Y + iHeight);
			arrUV[3] = new Point(_uvOffset.X + iWidth, _uvOffset.Y + iHeight);

			return arrUV;
		}		
	}
}
