using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Xna.Framework;

using NuclearWinter.Input;

namespace CraftStudio
{
		/// <summary>
		/// The runtime's game: creates the graphics device manager and the input manager, which is
		/// read once per frame, and loads content from the Content folder. Work posted to the game
		/// thread (the web requests' completions) runs once per frame, as a window's message loop ran it.
		/// </summary>
		internal class CraftStudioRuntimeBase : Game
		{
				public GraphicsDeviceManager Graphics { get; private set; }
				public InputManager InputMgr { get; private set; }
				public GameForm Form { get; private set; }
				private GameSynchronizationContext mSynchronizationContext = new GameSynchronizationContext();

				public CraftStudioRuntimeBase()
				{
						Graphics = new GraphicsDeviceManager(this);
						Content.RootDirectory = "Content";
						InputMgr = new InputManager(this);
						Form = new GameForm(Window);
						SynchronizationContext.SetSynchronizationContext(mSynchronizationContext);
				}

				public void SetWindowTitle(string _strTitle)
				{
						Window.Title = _strTitle;
				}

				protected override void Update(GameTime _time)
				{
						// Read here, at the end of the frame's update, for the next frame.
						InputMgr.Update();
						mSynchronizationContext.RunPosted();

						base.Update(_time);
				}
		}

		/// <summary>
		/// The game thread's synchronization context: posted work waits for RunPosted.
		/// </summary>
		internal class GameSynchronizationContext : SynchronizationContext
		{
				private ConcurrentQueue<Tuple<SendOrPostCallback, object>> mPosted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

				public override void Post(SendOrPostCallback _callback, object _state)
				{
						mPosted.Enqueue(Tuple.Create(_callback, _state));
				}

				public void RunPosted()
				{
						Tuple<SendOrPostCallback, object> work;
						while (mPosted.TryDequeue(out work))
								work.Item1(work.Item2);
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
