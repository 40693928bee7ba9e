using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render
{
	/// <summary>
	/// Draws its Renderable once for each camera, through MonoGame's built-in BasicEffect, and
	/// keeps the stack of world matrices that renderables push while drawing.
	/// </summary>
	public class Renderer
	{
		public Game Game { get; private set; }
		public Renderable Renderable { get; set; }
		public List<Camera.Camera> Cameras { get; private set; }

		private BasicEffect mEffect;
		private Stack<Matrix> mWorldMatrices;

		public Renderer(Game _game, ContentManager _content)
		{
			Game = _game;
			Cameras = new List<Camera.Camera>();
			mWorldMatrices = new Stack<Matrix>();
			mWorldMatrices.Push(Matrix.Identity);

			// No content file is needed: the effect is built into MonoGame.
			mEffect = new BasicEffect(Game.GraphicsDevice);
			mEffect.TextureEnabled = true;
		}

		public void Update(float _fElapsedTime)
		{
			Renderable.Update(_fElapsedTime);
		}

		public void Draw()
		{
			GraphicsDevice device = Game.GraphicsDevice;
			// BasicEffect multiplies its colour by Alpha and TextureCache premultiplies textures; point
			// sampling keeps the tiles' inset UVs from blending with their neighbours.
			device.BlendState = BlendState.AlphaBlend;
			device.DepthStencilState = DepthStencilState.Default;
			device.SamplerStates[0] = SamplerState.PointClamp;

			foreach (Camera.Camera camera in Cameras)
			{
				device.Viewport = camera.Viewport;
				device.RasterizerState = RasterizerState.CullCounterClockwise;
				mEffect.View = camera.ViewMatrix;
				mEffect.Projection = camera.ProjectionMatrix;

				foreach (IRenderable renderable in Renderable.GetRenderablesInFrustum(camera.ViewMatrix * camera.ProjectionMatrix))
				{
					renderable.Draw();
				}
			}
		}

		/// <summary>
		/// The pushed matrix is local to the current one: vertices go through it first, then
		/// through the matrices pushed before it.
		/// </summary>
		public void PushWorldMatrix(Matrix _matrix)
		{
			mWorldMatrices.Push(_matrix * mWorldMatrices.Peek());
		}

		public void PopWorldMatrix()
		{
			mWorldMatrices.Pop();
		}

		public void SetTexture(Texture2D _texture)
		{
			mEffect.Texture = _texture;
			mEffect.TextureEnabled = (_texture != null);
		}

		public void SetColor(Color _color, float _fOpacity)
		{
			mEffect.DiffuseColor = _color.ToVector3();
			mEffect.Alpha = _fOpacity;
		}

		/// <summary>
		/// Applies the current texture, colour and world matrix with the current camera's view and
		/// projection; call it before each draw call.
		/// </summary>
		public void ApplyEffect()
		{
			mEffect.World = mWorldMatrices.Peek();
			mEffect.CurrentTechnique.Passes[0].Apply();
		}
	}
}
