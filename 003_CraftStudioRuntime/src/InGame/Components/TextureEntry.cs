/*
 * Pairs an XNA texture with an integer count of its users.
 */
using Microsoft.Xna.Framework.Graphics;
namespace CraftStudioRuntime.InGame.Components
{
    internal class TextureEntry
    {
        public int Users;
        public Texture2D Texture;
    }
}
