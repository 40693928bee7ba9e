/*
 * Builds and draws a textured mesh for one line of text from a bitmap font whose glyphs sit in a
 * grid of equal cells in one texture. Setting the text, texture, cell size or character ranges
 * only marks the mesh dirty, and GetTextWidth, Draw and RayHitTest rebuild it through
 * UpdateVertices before use. FindCharacterIndex maps each character to a cell index and per-glyph
 * offsets, which give both its texture cell and how far the pen advances. The pen starts at x = 0,
 * and Draw and RayHitTest shift the result by half the width plus an alignment offset, so
 * alignment changes need no rebuild.
 */
using System.Collections.Generic;
using CraftStudio.Render.Primitives;
using CraftStudioCommon;
using static CraftStudioCommon.ProjectData.Font;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Font
{
   public class TextRenderer : Renderable
   {
      /// <summary>
      /// Starts true so the first query or draw builds the mesh; UpdateVertices clears it.
      /// </summary>
      private bool mbVerticesDirty = true;
      private Texture2D mTexture;
      private int miBaseCharacterWidth;
      private int miBaseCharacterHeight;
      /// <summary>
      /// Searched in list order by FindCharacterIndex; the glyph cells of all ranges are numbered
      /// back to back in this order.
      /// </summary>
      private List<CharacterRange> mlCharacterRanges;
      private string mstrText = "";
      private TextAlignment mAlignment = TextAlignment.Center;

      // Private rendering buffers:
      private VertexPositionNormalTexture[] maVertices;
      private short[] maIndices;
      /// <summary>
      /// Sum of glyph advances in texture pixels, before the 1/16 world scale; zero when there is
      /// nothing to draw.
      /// </summary>
      private int miTextWidth;

      // Bounding quad:
      private Quad mBoundingQuad;

      // Properties:
      public Texture2D Texture
      {
         get { return mTexture; }
         set { mTexture = value; mbVerticesDirty = true; }
      }

      public int BaseCharacterWidth
      {
         get { return miBaseCharacterWidth; }
         set { miBaseCharacterWidth = value; mbVerticesDirty = true; }
      }

      public int BaseCharacterHeight
      {
         get { return miBaseCharacterHeight; }
         set { miBaseCharacterHeight = value; mbVerticesDirty = true; }
      }

      public List<CharacterRange> CharacterRanges
      {
         get { return mlCharacterRanges; }
         set { mlCharacterRanges = value; mbVerticesDirty = true; }
      }

      public string Text
      {
         get { return mstrText; }
         set { mstrText = value; mbVerticesDirty = true; }
      }

      public TextAlignment Alignment
      {
         get { return mAlignment; }
         // No dirty flag here: alignment is applied as a translation in Draw and RayHitTest, not
         // baked into the vertices.
         set { mAlignment = value; }
      }

      // Constructor:
      public TextRenderer( Renderer _renderer, string _strText, Texture2D _texture, int _iBaseCharacterWidth, int _iBaseCharacterHeight, List<CharacterRange> _lRanges )
         : base( _renderer )
      {
         mstrText = _strText;
         miBaseCharacterWidth = _iBaseCharacterWidth;
         miBaseCharacterHeight = _iBaseCharacterHeight;
         mlCharacterRanges = _lRanges;
         Texture = _texture;
      }

      /// <summary>
      /// Null measures the current Text using the cached mesh width, rebuilding first if stale; any
      /// other string is measured without touching the mesh. Both results are in texture pixels.
      /// </summary>
      public int GetTextWidth( string _strText = null )
      {
         if( _strText == null )
         {
            if( mbVerticesDirty )
               UpdateVertices();

            return miTextWidth;
         }

         return MeasureText( _strText );
      }
      private int MeasureText( string _strText )
      {
         int iWidth = 0;
         var iCharacterPerRow = Texture?.Width / miBaseCharacterWidth;
         for( int i = 0; i < _strText.Length; ++i )
         {
            int iCharValue = _strText[ i ];
            CharacterInfo charInfo;
            uint iCharacterIndex = FindCharacterIndex( iCharValue, out charInfo );
            if( iCharacterIndex == uint.MaxValue ) // Couldn't find character, replace by [DEL] character:
            {
               iCharValue = '\u007f';
               iCharacterIndex = FindCharacterIndex( iCharValue, out charInfo );
            }

            // Advance is the glyph's EndOffset, or the full cell width when EndOffset is 0, minus
            // its StartOffset: with 16-pixel cells, StartOffset 2 and EndOffset 0 give 14, and
            // EndOffset 12 gives 10.
            int iLength = ( charInfo.EndOffset != 0 ? charInfo.EndOffset : miBaseCharacterWidth ) - charInfo.StartOffset;
            iWidth += iLength;
         }

         return iWidth;
      }
      private void UpdateVertices()
      {
         mbVerticesDirty = false;

         // With no texture or no text the mesh and bounding quad are dropped, so Draw draws
         // nothing and RayHitTest reports no hit.
         if( Texture == null || string.IsNullOrEmpty( mstrText ) )
         {
            miTextWidth = 0;
            maVertices = null;
            mBoundingQuad = null; // Remove old bounding quad
            return;
         }

         maVertices = new VertexPositionNormalTexture[ 4 * Text.Length ];
         maIndices = new short[ 6 * Text.Length ];
         miTextWidth = 0;

         Vector2 vTextureSize = new Vector2( Texture.Width, Texture.Height );
         var iCharacterPerRow = Texture.Width / miBaseCharacterWidth;

         // 0.0625 is 1/16 and turns texture pixels into world units: a 16-pixel cell is 1 unit
         // tall, so its quad spans y from -0.5 to 0.5.
         float fHalfHeight = miBaseCharacterHeight * 0.5f * 0.0625f;

         for( int i = 0; i < Text.Length; ++i )
         {
            int iCharValue = Text[ i ];
            CharacterInfo charInfo;
            uint iCharacterIndex = FindCharacterIndex( iCharValue, out charInfo );
            if( iCharacterIndex == uint.MaxValue ) // Couldn't find character, replace by [DEL] character:
            {
               iCharValue = '\u007f';
               iCharacterIndex = FindCharacterIndex( iCharValue, out charInfo );
            }

            int iLength = ( charInfo.EndOffset != 0 ? charInfo.EndOffset : miBaseCharacterWidth ) - charInfo.StartOffset;

            // The whole cell is drawn, shifted left by StartOffset so the glyph's visible part
            // begins at the pen; neighbouring cells may overlap in their blank margins.
            int iBaseX = miTextWidth;

            // Cells are read row by row: a 256-pixel-wide texture with 16-pixel cells has 16 per
            // row, so index 35 is column 3, row 2, and its top-left UV is (48, 2 × cell height)
            // divided by the texture size.
            maVertices[ i * 4 + 0 ] = new VertexPositionNormalTexture()
               {
                  Position = new Vector3( ( iBaseX - charInfo.StartOffset ) * 0.0625f, fHalfHeight, 0 ), 
                  Normal = Vector3.Backward,
                  TextureCoordinate = new Vector2( (iCharacterIndex % iCharacterPerRow) * miBaseCharacterWidth, (iCharacterIndex / iCharacterPerRow) * miBaseCharacterHeight) / vTextureSize
               };
            maVertices[ i * 4 + 1 ] = new VertexPositionNormalTexture()
            {
               Position = new Vector3( (iBaseX - charInfo.StartOffset + miBaseCharacterWidth) * 0.0625f, fHalfHeight, 0 ),
               Normal = Vector3.Backward,
               TextureCoordinate = new Vector2( (iCharacterIndex % iCharacterPerRow) * miBaseCharacterWidth + miBaseCharacterWidth, (iCharacterIndex / iCharacterPerRow) * miBaseCharacterHeight ) / vTextureSize
            };
            maVertices[ i * 4 + 2 ] = new VertexPositionNormalTexture()
            {
               Position = new Vector3( (iBaseX - charInfo.StartOffset) * 0.0625f, -fHalfHeight, 0 ),
               Normal = Vector3.Backward,
               TextureCoordinate = new Vector2( (iCharacterIndex % iCharacterPerRow) * miBaseCharacterWidth, ((iCharacterIndex / iCharacterPerRow) + 1) * miBaseCharacterHeight ) / vTextureSize
            };
            maVertices[ i * 4 + 3 ] = new VertexPositionNormalTexture()
            {
               Position = new Vector3( (iBaseX - charInfo.StartOffset + miBaseCharacterWidth) * 0.0625f, -fHalfHeight, 0 ),
               Normal = Vector3.Backward,
               TextureCoordinate = new Vector2( (iCharacterIndex % iCharacterPerRow) * miBaseCharacterWidth + miBaseCharacterWidth, ((iCharacterIndex / iCharacterPerRow) + 1) * miBaseCharacterHeight ) / vTextureSize
            };

            // Two triangles per glyph, (0,1,2) and (1,3,2), share the diagonal between vertices 1
            // and 2 and wind the same way, so both face +Z.
            maIndices[ i * 6 + 0 ] = (short)(i * 4 + 0);
            maIndices[ i * 6 + 1 ] = (short)(i * 4 + 1);
            maIndices[ i * 6 + 2 ] = (short)(i * 4 + 2);
            maIndices[ i * 6 + 3 ] = (short)(i * 4 + 1);
            maIndices[ i * 6 + 4 ] = (short)(i * 4 + 3);
            maIndices[ i * 6 + 5 ] = (short)(i * 4 + 2);

            miTextWidth += iLength;
         }

         // Update the bounding quad:
         mBoundingQuad = new Quad( new Vector2( miTextWidth, miBaseCharacterHeight ) * 0.0625f );
      }

      /// <summary>
      /// The index is the count of glyphs in earlier ranges plus the offset inside the matching
      /// range, and the first range that contains the character wins. With ranges 32–126 (95
      /// entries) then 160–255, 'A' (65) gives 33 and 161 gives 96. Returns uint.MaxValue with null
      /// info when no range holds the character.
      /// </summary>
      private uint FindCharacterIndex( int _iCharValue, out CharacterInfo _charInfo )
      {
         uint uiCharsBeforeRange = 0;
         foreach( var range in mlCharacterRanges )
         {
         if( range.StartCharacter <= _iCharValue && range.EndCharacter >= _iCharValue )
         {
               _charInfo = range.CharacterInfos[ _iCharValue - range.StartCharacter ];
               return (uint)( uiCharsBeforeRange + ( _iCharValue - range.StartCharacter ) );
            }

            uiCharsBeforeRange += (uint)range.CharacterInfos.Length;
         }

         _charInfo = null;
         return uint.MaxValue;
      }

      public override void Draw()
      {
         if( mbVerticesDirty )
            UpdateVertices();

         if( Opacity <= 0 || maVertices == null )
            return;

         // Subtracting half the width centers the mesh on the origin, and the alignment offset
         // then moves it: Left nets 0, so the text starts at the origin; Right nets minus the
         // width, so it ends there. PopWorldMatrix must follow to restore the caller's matrix.
         Renderer.PushWorldMatrix( Matrix.CreateTranslation( -miTextWidth / 2f * 0.0625f + GetAlignmentOffset(), 0, 0 ) );
         {
            Renderer.SetTexture( Texture );
            Renderer.SetColor( ColorModulation, Opacity );

            Renderer.ApplyEffect();

            // The primitive count is indices / 3, which is two triangles per character.
            Renderer.Game.GraphicsDevice.DrawUserIndexedPrimitives( PrimitiveType.TriangleList, maVertices, 0, maVertices.Length, maIndices, 0, maIndices.Length / 3 );
         }
         Renderer.PopWorldMatrix();
      }

      private float GetAlignmentOffset()
      {
         switch( mAlignment )
         {
            case TextAlignment.Left:
               return miTextWidth / 2f * 0.0625f;

            case TextAlignment.Center:
               return 0;

            case TextAlignment.Right:
               return -miTextWidth / 2f * 0.0625f;
               
            default:
               return 0.0f;
         }
      }

      /// <summary>
      /// Tests against a flat quad of text width by cell height centered on the origin, which
      /// matches the Center layout. The ray is moved by the opposite alignment offset instead of
      /// moving the quad, and since a translation leaves directions unchanged, only its position
      /// shifts.
      /// </summary>
      public override bool RayHitTest( Ray _ray, out float _fDistance, out Vector3 _vNormal )
      {
         if( mbVerticesDirty )
            UpdateVertices();

         if( mBoundingQuad == null )
         {
            _fDistance = 0;
            _vNormal = Vector3.Zero;
            return false;
         }

         var mat = Matrix.CreateTranslation( -GetAlignmentOffset(), 0, 0 );
         Ray localRay = new Ray(
            Vector3.Transform( _ray.Position, mat ),
            Vector3.TransformNormal( _ray.Direction, mat ) );

         int dummy;
         return RayIntersectsPrimitive( ref localRay, mBoundingQuad, out _fDistance, out dummy, out _vNormal );
      }
   }
}
