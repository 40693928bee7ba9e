using System;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;

using NuclearWinter.Input;

namespace CraftStudio
{
		/// <summary>
		/// The runtime's game: creates the graphics device manager and the input manager, which is
		/// read once per frame, and loads content from the Content folder.
		/// </summary>
		internal class CraftStudioRuntimeBase : Game
		{
				public GraphicsDeviceManager Graphics { get; private set; }
				public InputManager InputMgr { get; private set; }
				public GameForm Form { get; private set; }

				public CraftStudioRuntimeBase()
				{
						Graphics = new GraphicsDeviceManager(this);
						Content.RootDirectory = "Content";
						InputMgr = new InputManager(this);
						Form = new GameForm(Window);
				}

				public void SetWindowTitle(string _strTitle)
				{
						Window.Title = _strTitle;
				}

				protected override void Update(GameTime _time)
				{
						// Read here, at the end of the frame's update, for the next frame.
						InputMgr.Update();

						base.Update(_time);
				}
		}

		/// <summary>
		/// The members of the game window that the runtime sizes and follows.
		/// </summary>
		internal class GameForm
		{
				[DllImport("libSDL2-2.0.so.0")]
				static extern void SDL_SetWindowMinimumSize(IntPtr _window, int _iWidth, int _iHeight);

				private GameWindow mWindow;
				private System.Drawing.Size mMinimumSize;

				public GameForm(GameWindow _window)
				{
						mWindow = _window;
				}

				public System.Drawing.Size MinimumSize
				{
						get { return mMinimumSize; }
						set
						{
								mMinimumSize = value;
								SDL_SetWindowMinimumSize(mWindow.Handle, value.Width, value.Height);
						}
				}

				public System.Drawing.Size ClientSize
				{
						get { return new System.Drawing.Size(mWindow.ClientBounds.Width, mWindow.ClientBounds.Height); }
				}

				public event EventHandler<EventArgs> Resize
				{
						add { mWindow.ClientSizeChanged += value; }
						remove { mWindow.ClientSizeChanged -= value; }
				}
		}
}
