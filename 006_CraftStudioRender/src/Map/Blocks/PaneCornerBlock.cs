/*
 * Builds an L-shaped pane block a quarter tile thick and a full tile tall. One arm runs along +X
 * from x = -0.125 to 0.5, the other along -Z from z = 0.125 to -0.5, both in tile units before the
 * 1/16 scale. Ten quads cover it: six side walls, plus top and bottom each split into two
 * rectangles. The static helpers size each quad's tile-set rectangle to its face's real extent, so
 * the texture keeps its proportions.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
   public class PaneCornerBlock : BaseBlock
   {
      public PaneCornerBlock( BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize )
      {
         float fTileSize = _uiTileSize * 0.0625f;
         BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.PaneCorner ] );
         Vector3 A = new Vector3( -0.125f, 0.5f, 0.125f ) * fTileSize;
         Vector3 B = new Vector3( 0.5f, 0.5f, 0.125f ) * fTileSize;
         Vector3 C = new Vector3( -0.125f, -0.5f, 0.125f ) * fTileSize;
         Vector3 D = new Vector3( 0.5f, -0.5f, 0.125f ) * fTileSize;
         Vector3 E = new Vector3( -0.125f, 0.5f, -0.5f ) * fTileSize;
         Vector3 F = new Vector3( -0.125f, -0.5f, -0.5f ) * fTileSize;
         Vector3 G = new Vector3( 0.125f, 0.5f, -0.5f ) * fTileSize;
         Vector3 H = new Vector3( 0.125f, -0.5f, -0.5f ) * fTileSize;
         Vector3 I = new Vector3( 0.125f, 0.5f, -0.125f ) * fTileSize;
         Vector3 J = new Vector3( 0.125f, -0.5f, -0.125f ) * fTileSize;
         Vector3 K = new Vector3( 0.5f, 0.5f, -0.125f ) * fTileSize;
         Vector3 L = new Vector3( 0.5f, -0.5f, -0.125f ) * fTileSize;
         Vector3 M = new Vector3( -0.125f, 0.5f, -0.125f ) * fTileSize;
         Vector3 N = new Vector3( -0.125f, -0.5f, -0.125f ) * fTileSize;

         // Quads 0–5 go round the outline. 6–7 are the bottom and 8–9 the top, and each pair
         // splits the L into the X arm and the remaining part of the -Z arm.
         SetupQuadPositions( 0, new[] { B, A, C, D } );
         SetupQuadPositions( 1, new[] { A, E, F, C } );
         SetupQuadPositions( 2, new[] { E, G, H, F } );
         SetupQuadPositions( 3, new[] { G, I, J, H } );
         SetupQuadPositions( 4, new[] { I, K, L, J } );
         SetupQuadPositions( 5, new[] { K, B, D, L } );
         SetupQuadPositions( 6, new[] { D, C, N, L } );
         SetupQuadPositions( 7, new[] { J, N, F, H } );
         SetupQuadPositions( 8, new[] { K, M, A, B } );
         SetupQuadPositions( 9, new[] { G, E, M, I } );

         SetupQuadNormal( 0, Vector3.UnitZ );
         SetupQuadNormal( 1, -Vector3.UnitX );
         SetupQuadNormal( 2, -Vector3.UnitZ );
         SetupQuadNormal( 3, Vector3.UnitX );
         SetupQuadNormal( 4, -Vector3.UnitZ );
         SetupQuadNormal( 5, Vector3.UnitX );

         SetupQuadNormal( 6, -Vector3.UnitY );
         SetupQuadNormal( 7, -Vector3.UnitY );

         SetupQuadNormal( 8, Vector3.UnitY );
         SetupQuadNormal( 9, Vector3.UnitY );

         SetupQuadUVs( _blockType, _uiTileSize, _vTileSetSize );
      }

      public static Point GetUVCenter( int _iQuad, Point _uvOffset, ushort _uiTileSize )
      {
         ushort width = _uiTileSize;
         ushort height = _uiTileSize;

         // Sizes are in quarter tiles and follow the face sizes: 2 and 5 are the quarter-wide end
         // caps, 3 and 4 the 1.5-quarter inner walls, and 0 and 1 the 2.5-quarter outer walls; top
         // and bottom pieces set both sizes. The quarter uses integer division first, so 16- and
         // 18-pixel tiles both give 4, 6 and 10. Any other index keeps the full tile.
         switch( _iQuad ) // Set the sizes accordingly
         {
            case 2:
            case 5:
               width = (ushort)( _uiTileSize / 4 );
               break;
            case 3:
            case 4:
               width = (ushort)( _uiTileSize / 4 * 1.5f );
               break;
            case 0:
            case 1:
               width = (ushort)( _uiTileSize / 4 * 2.5f );
               break;

            case 7:
            case 9:
               height = (ushort)( _uiTileSize / 4 * 1.5f );
               width = (ushort)( _uiTileSize / 4 );
               break;
            case 6:
            case 8:
               height = (ushort)( _uiTileSize / 4 );
               width = (ushort)( _uiTileSize / 4 * 2.5f );
               break;
         }

         // Halves round down: for quad 7 on a 16-pixel tile, width 4 and height 6 give the offset
         // plus (2, 3).
         return new Point( _uvOffset.X + width / 2, _uvOffset.Y + height / 2 );
      }

      public static Point[] GetUVPoints( int _iQuad, Point _uvOffset, ushort _uiTileSize )
      {
         Point[] paUVs = new Point[ 4 ];

         ushort width = _uiTileSize;
         ushort height = _uiTileSize;

         // Same sizing as GetUVCenter; the two switches must stay in step.
         switch( _iQuad ) // Set the sizes accordingly
         {
            case 2:
            case 5:
               width = (ushort)( _uiTileSize / 4 );
               break;
            case 3:
            case 4:
               width = (ushort)( _uiTileSize / 4 * 1.5f );
               break;
            case 0:
            case 1:
               width = (ushort)( _uiTileSize / 4 * 2.5f );
               break;

            case 7:
            case 9:
               height = (ushort)( _uiTileSize / 4 * 1.5f );
               width = (ushort)( _uiTileSize / 4 );
               break;
            case 6:
            case 8:
               height = (ushort)( _uiTileSize / 4 );
               width = (ushort)( _uiTileSize / 4 * 2.5f );
               break;
         }

         // Same corner order as the cube: right-top, left-top, left-bottom, right-bottom.
         paUVs[ 0 ] = new Point( _uvOffset.X + width, _uvOffset.Y );
         paUVs[ 1 ] = new Point( _uvOffset.X, _uvOffset.Y );
         paUVs[ 2 ] = new Point( _uvOffset.X, _uvOffset.Y + height );
         paUVs[ 3 ] = new Point( _uvOffset.X + width, _uvOffset.Y + height );

         return paUVs;
      }
   }
}
