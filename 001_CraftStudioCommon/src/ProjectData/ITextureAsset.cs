/*
 * Contract for an asset that exposes an XNA Graphics Texture through a read-only property.
 */
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioCommon.ProjectData
{
	public interface ITextureAsset
	{
        Texture Texture { get; }
	}
}
