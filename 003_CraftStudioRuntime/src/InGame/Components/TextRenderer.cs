/*
 * Draws a game object's text with a bitmap font. Font textures come from the game instance's
 * shared texture cache, keyed by font id, and each GetTexture is paired with a ReleaseTexture when
 * the font is replaced or the component is destroyed. If the font id is not found in the game
 * package, the text renderer is built with no texture and ShouldRender keeps it out of drawing.
 * Draw renders the text under the object's global matrix.
 */
using NLua;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CraftStudio.Render;
using CraftStudio.Render.Camera;
using CraftStudio.Render.Font;

using CraftStudioCommon.ProjectData;

namespace CraftStudioRuntime.InGame.Components
{
		internal class TextRenderer : Component, CraftStudio.Render.IRenderable
		{
				public CraftStudio.Render.Font.TextRenderer Renderer { get; private set; }
				private Font mFont;

				public Font Font
				{
						get { return mFont; }

						set
						{
								// The previous font's cache reference is released first. This
								// happens even when the same font is assigned again, and the lines
								// below then acquire it anew.
								if (mFont != null)
								{										
										GameObject.GameInstance.AssetTextureCache.ReleaseTexture(mFont.Id);
								}
								mFont = value;
								if (mFont != null)
								{
										Renderer.BaseCharacterWidth = (int)mFont.BaseCharacterWidth;
										Renderer.BaseCharacterHeight = (int)mFont.BaseCharacterHeight;
										Renderer.CharacterRanges = mFont.CharacterRanges;
										Renderer.Texture = GameObject.GameInstance.AssetTextureCache.GetTexture(Font.Id, Font.Texture.RawData);
								}
								else
								{
										Renderer.Texture = null;
								}
						}
				}

				public TextRenderer(GameObject _obj, CraftStudioCommon.ProjectData.Components.TextRenderer _component) : base(_obj)
				{
						GameObject.LuaSelf["textRenderer"] = LuaSelf;

						// If the asset is missing, mFont stays null, and ShouldRender returns
						// false for this component from then on.
						if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(_component.FontId, out mFont))
						{
								Renderer = new CraftStudio.Render.Font.TextRenderer(GameObject.GameInstance.Renderer, _component.Text, null, 0, 0, null);
						}
						else
						{
								var fontTexture = GameObject.GameInstance.AssetTextureCache.GetTexture(mFont.Id, mFont.Texture.RawData);
								Renderer = new CraftStudio.Render.Font.TextRenderer(GameObject.GameInstance.Renderer, _component.Text, fontTexture, (int)mFont.BaseCharacterWidth, (int)mFont.BaseCharacterHeight, mFont.CharacterRanges);
						}

						Renderer.Alignment = _component.Alignment;
						Renderer.Opacity = _component.Opacity;
				}

				public override bool ShouldRender(Matrix _mtxViewProj)
				{
						if (mFont == null)
						{
								return false;
						}

						return true;
				}

				public override void Update(float _fElapsedTime)
				{
				}

				/// <summary>
				/// Push and pop must stay paired, so that later renderables do not inherit this
				/// object's world matrix.
				/// </summary>
				public void Draw()
				{
						GameObject.GameInstance.Renderer.PushWorldMatrix(GameObject.Transform.ComputeGlobalMatrix());
						Renderer.Draw();
						GameObject.GameInstance.Renderer.PopWorldMatrix();
				}

				public override void OnDestroy()
				{
						if (mFont != null)
						{
							GameObject.GameInstance.AssetTextureCache.ReleaseTexture(mFont.Id);
						}
						mFont = null;
						Renderer = null;

						base.OnDestroy();
				}
		}
}
