/*
 * Builds the mesh and texture mapping for a wedge-shaped block whose fifth face slopes from the
 * top back edge down to the bottom front edge. The constructor allocates the quads, places their
 * corners, sets normals and then the UVs. The static helpers give each quad's UV corners and
 * center in tile-set pixels. Two side faces repeat a corner so the quad collapses to a triangle,
 * and GetUVPoints repeats the matching UV point at the same index.
 */
using System;
using CraftStudio.Render;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map.Blocks
{
   public class SlopeBlock : BaseBlock
   {
      public SlopeBlock(BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize)
      {
         // Converts pixels to world units at 16 per unit, so a 16 tile gives a block edge of 1 and
         // a 32 tile gives 2.
         float fTileSize = _uiTileSize * 0.0625f;
         // Quad storage must exist before positions and normals are written to indices 0 to 4.
         BuildArraysForQuads(BlockLayout.QuadsPerShape[BlockShape.Slope]);
         // Only six cube corners are needed, since the wedge has none where Y = 0.5 and Z = 0.5.
         Vector3 c000 = new Vector3(-0.5f, 0.5f, -0.5f) * fTileSize;
         Vector3 c100 = new Vector3(0.5f, 0.5f, -0.5f) * fTileSize;
         Vector3 c010 = new Vector3(0.5f, -0.5f, -0.5f) * fTileSize;
         Vector3 c001 = new Vector3(-0.5f, -0.5f, -0.5f) * fTileSize;
         Vector3 c110 = new Vector3(-0.5f, -0.5f, 0.5f) * fTileSize;
         Vector3 c111 = new Vector3(0.5f, -0.5f, 0.5f) * fTileSize;
         this.SetupQuadPositions(0, new Vector3[]
			{
				c000, 
				c100, 
				c010, 
				c001
			});
         // Corners 1 and 2 are both c111, so the X = 0.5 side is a triangle.
         this.SetupQuadPositions(1, new Vector3[]
			{
				c100, 
				c111, 
				c111, 
				c010
			});
         this.SetupQuadPositions(2, new Vector3[]
			{
				c111, 
				c110, 
				c001, 
				c010
			});
         // Corners 0 and 3 are both c110, so the X = -0.5 side is a triangle.
         this.SetupQuadPositions(3, new Vector3[]
			{
				c110, 
				c000, 
				c001, 
				c110
			});
         // Joins the edge at Y = 0.5, Z = -0.5 to the edge at Y = -0.5, Z = 0.5, hence the normal
         // (0, 1, 1) normalized.
         this.SetupQuadPositions(4, new Vector3[]
			{
				c100, 
				c000, 
				c110, 
				c111
			});
         this.SetupQuadNormal(0, -Vector3.UnitZ);
         this.SetupQuadNormal(1, Vector3.UnitX);
         this.SetupQuadNormal(2, -Vector3.UnitY);
         this.SetupQuadNormal(3, -Vector3.UnitX);
         Vector3 slopeNormal = new Vector3(0f, 1f, 1f);
         slopeNormal.Normalize();
         this.SetupQuadNormal(4, slopeNormal);
         this.SetupQuadUVs(_blockType, _uiTileSize, _vTileSetSize);
      }

      /// <summary>
      /// For the sloped quad 4, the vertical extent grows to 1.4 times the tile, upward from the
      /// tile's bottom. With a tile size of 16 that is 22 (16 × 1.4 = 22.4, truncated), from -6 to
      /// 16, so the center Y is the offset plus 5, while the center X stays at the offset plus 8.
      /// </summary>
      public static Point GetUVCenter(int _iQuad, Point _uvOffset, ushort _uiTileSize)
      {
         ushort uiHeight = _uiTileSize;
         if (_iQuad == 4)
         {
            uiHeight = (ushort)(_uiTileSize * 1.4f);
         }
         return new Point(_uvOffset.X + _uiTileSize / 2, _uvOffset.Y + (_uiTileSize - uiHeight) + uiHeight / 2);
      }

      public static Point[] GetUVPoints(int _iQuad, Point _uvOffset, ushort _uiTileSize)
      {
         // Default order is top-right, top-left, bottom-left, bottom-right.
         Point[] aPoints = new Point[4];
         switch (_iQuad)
         {
            case 1:
            {
               // Indices 1 and 2 share the bottom-left point, matching the repeated c111.
               aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
               aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
               aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
               aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
               break;
            }
            case 3:
            {
               // Indices 0 and 3 share the bottom-right point, matching the repeated c110.
               aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
               aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
               aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
               aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
               break;
            }
            case 4:
            {
               // The top edge rises by 0.4 of the tile, truncated, so with tile 16 it sits 6
               // pixels above the offset.
               aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
               aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y - (int)(_uiTileSize * 0.4f));
               aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
               aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
               break;
            }
            default:
            {
               aPoints[0] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y);
               aPoints[1] = new Point(_uvOffset.X, _uvOffset.Y);
               aPoints[2] = new Point(_uvOffset.X, _uvOffset.Y + _uiTileSize);
               aPoints[3] = new Point(_uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize);
               break;
            }
         }
         return aPoints;
      }
   }
}
