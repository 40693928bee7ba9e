/*
 * Wraps a renderer camera for a game object. The constructor copies the projection mode, the field
 * of view (converted from degrees to radians), the orthographic scale and a normalized viewport
 * rectangle from the project data. It then registers the component in the game instance's active
 * camera list and the renderer's camera list, and OnDestroy removes both entries. SetupRendering
 * copies the object's global position and orientation into the renderer camera and turns the
 * viewport fractions into pixels.
 */
using System.Collections.Generic;

using NLua;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CraftStudio.Render.Camera;

namespace CraftStudioRuntime.InGame.Components
{
		internal class Camera : Component
		{			
				/// <summary>
				/// These are fractions of the back buffer, not pixels: position (0.5, 0) and size
				/// (0.5, 1) on a 1280x720 buffer give a 640x720 viewport that starts at x = 640.
				/// </summary>
				public Vector2 ViewportPosition, ViewportSize;
				public CraftStudio.Render.Camera.Camera ActualCamera { get; private set; }

				public Camera(GameObject _obj, CraftStudioCommon.ProjectData.Components.Camera _component) : base(_obj)
				{
						// Exposes this component to Lua as the object's "camera" entry.
						GameObject.LuaSelf["camera"] = LuaSelf;

						ActualCamera = new CraftStudio.Render.Camera.Camera();

						ActualCamera.ProjectionMode = (ProjectionMode)_component.ProjectionMode;
						ActualCamera.FOV = MathHelper.ToRadians(_component.FOV);
						ActualCamera.OrthographicScale = _component.OrthographicScale;

						ViewportPosition = _component.RenderViewportPosition;
						ViewportSize = _component.RenderViewportSize;

						GameObject.GameInstance.ActiveCameras.Add(this);
						GameObject.GameInstance.Renderer.Cameras.Add(ActualCamera);
				}

				public override void OnDestroy()
				{
						GameObject.GameInstance.Renderer.Cameras.Remove(ActualCamera);
						GameObject.GameInstance.ActiveCameras.Remove(this);
						base.OnDestroy();
				}

				public override void Update(float _fElapsedTime)
				{
				}

				public void SetupRendering()
				{
						ActualCamera.Position = GameObject.Transform.GetGlobalPosition();
						ActualCamera.Orientation = GameObject.Transform.GetGlobalOrientation();

						ActualCamera.Viewport = new Viewport(
							(int)(ViewportPosition.X * GameObject.GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferWidth),
							(int)(ViewportPosition.Y * GameObject.GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferHeight),
							(int)(ViewportSize.X * GameObject.GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferWidth),
							(int)(ViewportSize.Y * GameObject.GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferHeight));
				}
		}
}
