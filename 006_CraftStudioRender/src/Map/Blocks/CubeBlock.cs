/*
 * Builds the mesh of a full cube block centered on the origin, with an edge of one tile scaled by
 * 1/16. It gives each of six face quads its corners and outward normal, then texture coordinates
 * from the block type. The static helpers give a face's tile-set pixel rectangle and center, and
 * since every face uses a whole tile, the quad index does not change their result.
 */
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Map.Blocks
{
   public class CubeBlock : BaseBlock
   {
      public CubeBlock( BlockType _blockType, ushort _uiTileSize, Vector2 _vTileSetSize )
      {
         float fTileSize = _uiTileSize * 0.0625f;
         BuildArraysForQuads( BlockLayout.QuadsPerShape[ BlockShape.Cube ] );
         // A–D form the face at z = -0.5 and E–H the face at z = +0.5, so a 16-pixel tile gives a
         // cube one unit wide.
         Vector3 A = new Vector3( -0.5f, 0.5f, -0.5f ) * fTileSize;
         Vector3 B = new Vector3( 0.5f, 0.5f, -0.5f ) * fTileSize;
         Vector3 C = new Vector3( 0.5f, -0.5f, -0.5f ) * fTileSize;
         Vector3 D = new Vector3( -0.5f, -0.5f, -0.5f ) * fTileSize;
         Vector3 E = new Vector3( 0.5f, 0.5f, 0.5f ) * fTileSize;
         Vector3 F = new Vector3( -0.5f, 0.5f, 0.5f ) * fTileSize;
         Vector3 G = new Vector3( -0.5f, -0.5f, 0.5f ) * fTileSize;
         Vector3 H = new Vector3( 0.5f, -0.5f, 0.5f ) * fTileSize;

         SetupQuadPositions( 0, new[] {E,F,G,H});
         SetupQuadPositions( 1, new[] { A, B, C, D } );
         SetupQuadPositions( 2, new[] { B, E, H, C } );
         SetupQuadPositions( 3, new[] { H, G, D, C } );
         SetupQuadPositions( 4, new[] { F, A, D, G } );
         SetupQuadPositions( 5, new[] { B, A, F, E } );
         
         SetupQuadNormal( 0, Vector3.UnitZ );
         SetupQuadNormal( 1, -Vector3.UnitZ );
         SetupQuadNormal( 2, Vector3.UnitX );
         SetupQuadNormal( 3, -Vector3.UnitY );
         SetupQuadNormal( 4, -Vector3.UnitX );
         SetupQuadNormal( 5, Vector3.UnitY);
         
         SetupQuadUVs( _blockType, _uiTileSize, _vTileSetSize );
      }

      public static Point GetUVCenter( int _iQuad, Point _uvOffset, ushort _uiTileSize )
      {
         return new Point( _uvOffset.X + _uiTileSize / 2, _uvOffset.Y + _uiTileSize / 2 );
      }

      /// <summary>
      /// Corners come in the order right-top, left-top, left-bottom, right-bottom, in tile-set
      /// pixels.
      /// </summary>
      public static Point[] GetUVPoints( int _iQuad, Point _uvOffset, ushort _uiTileSize )
      {
         return new[]
            {
               new Point( _uvOffset.X + _uiTileSize, _uvOffset.Y ),
               new Point( _uvOffset.X, _uvOffset.Y ),
               new Point( _uvOffset.X, _uvOffset.Y + _uiTileSize ),
               new Point( _uvOffset.X + _uiTileSize, _uvOffset.Y + _uiTileSize )
            };
      }
   }
}
