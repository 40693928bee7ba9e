/*
 * Runs the game loop for a packaged game. The constructor records the executable's directory and
 * switches the working directory to the game path. Initialize sets up a resizable window with a
 * depth/stencil buffer, and LoadContent then reads "GamePackage.dat" relative to that directory
 * and loads the startup scene into a new GameInstance. Update, Draw and OnExiting pass each frame
 * and the shutdown on to that GameInstance. The back-buffer size is matched to the window's client
 * area after loading and on every resize.
 */
using System;
using System.Reflection;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CraftStudio.Render;
using CraftStudio.Render.Camera;

using CraftStudioCommon.Runtime;

using CraftStudioRuntime.InGame;

namespace CraftStudioRuntime
{
		internal class CraftStudioRuntime : CraftStudio.CraftStudioRuntimeBase
		{
				public GameInstance GameInstance { get; private set; }

				public GamePackage GamePackage { get; private set; }
				public string RuntimePath { get; private set; }

		public bool Fullscreen { get; private set; }

				public CraftStudioRuntime(string _strPath, bool _bFullscreen)
				{
						// CodeBase is a URI, so its path is unescaped (for example "%20" back to a
						// space) before the directory name is taken.
						RuntimePath = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
						Fullscreen = _bFullscreen;

						// This has to happen before LoadContent, because the package is opened by
						// a relative file name.
						Directory.SetCurrentDirectory(_strPath);
				}

				protected override void Initialize()
				{
						Window.AllowUserResizing = true;
						Form.MinimumSize = new System.Drawing.Size(640, 480);

						Graphics.IsFullScreen = Fullscreen;
						Graphics.PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24Stencil8;
						Graphics.ApplyChanges();
						IsMouseVisible = true;

						base.Initialize();

			// Every window resize brings the back buffer back in line with the new client area.
			Form.Resize += (e, v) => {
				EnsureProperPresentationParams();
			};
		}

		protected override void LoadContent()
		{
						base.LoadContent();

						GamePackage = GamePackage.LoadFromFile("GamePackage.dat");
						SetWindowTitle(GamePackage.Title);

						GameInstance = new GameInstance(this);
						GameInstance.LoadScene(GamePackage.StartupSceneId);

						// Keeps the time spent loading the package and scene from showing up as
						// the first frame's elapsed time.
						ResetElapsedTime();

			EnsureProperPresentationParams();
		}

		private void EnsureProperPresentationParams()
		{
			// A minimized window reports an empty client size, and returning here avoids resetting
			// the device to a zero-size back buffer.
			if (Form.ClientSize.IsEmpty)
				return;

			if (Form.ClientSize.Width != GraphicsDevice.Viewport.Width ||
				Form.ClientSize.Height != GraphicsDevice.Viewport.Height)
			{
				PresentationParameters parameters = GraphicsDevice.PresentationParameters.Clone();
				parameters.BackBufferWidth = Form.ClientSize.Width;
				parameters.BackBufferHeight = Form.ClientSize.Height;

				// Reset recreates the swap buffers and depth buffers with the new size.
				GraphicsDevice.Reset(parameters);
			}
		}

				protected override void OnExiting(object _sender, ExitingEventArgs _args)
				{
						GameInstance.OnExiting();

						base.OnExiting(_sender, _args);
				}

				protected override void Update(GameTime _time)
				{
						// GameInstance works in seconds as a float, so 16 ms arrives as roughly
						// 0.016.
						float fElapsedTime = (float)_time.ElapsedGameTime.TotalSeconds;

						GameInstance.Update(fElapsedTime);

						base.Update(_time);
				}

				protected override void Draw(GameTime _time)
				{
						// The screen is cleared first so that areas no camera viewport covers stay
						// black.
						GraphicsDevice.Clear(Color.Black);
						
						GameInstance.Draw();

						base.Draw(_time);
				}
		}
}
