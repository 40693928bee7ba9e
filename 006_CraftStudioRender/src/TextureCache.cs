/*
 * Shares decoded textures by key with a user count. The first GetTexture for a key decodes the
 * bytes, and later calls return the same Texture2D. Each ReleaseTexture lowers the count and
 * disposes the texture when it reaches zero, so calls must pair up per key.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render
{
   public class TextureCache<T>
   {
      private class TextureEntry
      {
         public int Users;
         public Texture2D Texture;
      }
      private Dictionary<T, TextureEntry> mTextureCache = new Dictionary<T, TextureEntry>();
      private GraphicsDevice mGraphicsDevice;

      public bool IsEmpty()
      {
          return mTextureCache.Count == 0;
      }

      public TextureCache(GraphicsDevice _graphicsDevice)
      {
         mGraphicsDevice = _graphicsDevice;
      }

      public Texture2D GetTexture(T _id, byte[] _textureData)
      {
         TextureEntry entry;
         if (!mTextureCache.TryGetValue(_id, out entry))
         {
            MemoryStream hTextureStream = new MemoryStream(_textureData);
            Texture2D texture = Texture2D.FromStream(mGraphicsDevice, hTextureStream, DefaultColorProcessors.PremultiplyAlpha);
            hTextureStream.Dispose();

            entry = new TextureEntry { Users = 1, Texture = texture };
            mTextureCache[_id] = entry;
         }
         else
         {
            // On a hit _textureData is not read, so other bytes for the same key still return the
            // first texture.
            entry.Users++;
         }

         return entry.Texture;
      }

      public void ReleaseTexture(T _id)
      {
         // The indexer throws KeyNotFoundException for a key that is not cached.
         TextureEntry entry = mTextureCache[_id];
         entry.Users--;

         if (entry.Users == 0)
         {
             entry.Texture.Dispose();
            mTextureCache.Remove(_id);
         }
      }
   }
}
