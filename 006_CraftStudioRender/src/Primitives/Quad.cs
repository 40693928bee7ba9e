/*
 * Builds a single flat rectangle in the XY plane that is centered on the origin and faces +Z.
 * Index pairs outline its four edges as a closed loop, and Setup can later resize it in place by
 * moving its corners. TextRenderer uses it as the text's hit-test area.
 */
using Microsoft.Xna.Framework;

using CraftStudio.Render;

namespace CraftStudio.Render.Primitives
{
   public class Quad : Primitive, ILinePrimitive
   {
      public short[] LineIndices { get; private set; }

      public Quad( Vector2 _vSize )
      {
         BuildArraysForQuads( 1 );
         SetupQuadNormal( 0, Vector3.UnitZ );

         LineIndices = new short[]
            {
               0, 1,
               1, 2,
               2, 3,
               3, 0
            };

         Setup( _vSize );
      }

      public void Setup( Vector2 _vSize )
      {
         Vector3 A = new Vector3( new Vector2( -0.5f, 0.5f ) * _vSize, 0 );
         Vector3 B = new Vector3( new Vector2( 0.5f, 0.5f ) * _vSize, 0 );
         Vector3 C = new Vector3( new Vector2( 0.5f, -0.5f ) * _vSize, 0 );
         Vector3 D = new Vector3( new Vector2( -0.5f, -0.5f ) * _vSize, 0 );

         SetupQuadPositions( 0, new[] { A, B, C, D } );
      }
   }
}
