using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Xunit;

namespace CraftStudio.Tests.Render
{
	/// <summary>
	/// One MonoGame game (window, GL context, back buffer) per test process, living on a thread of
	/// its own, since the GL context belongs to the thread that made it. Tests hand it their work.
	/// </summary>
	public sealed class GraphicsFixture : IDisposable
	{
		public const int Width = 160;
		public const int Height = 120;

		private readonly BlockingCollection<Action> mWork = new BlockingCollection<Action>();
		private readonly Thread mThread;
		private Game mGame;

		public GraphicsFixture()
		{
			mThread = new Thread(() =>
			{
				foreach (Action work in mWork.GetConsumingEnumerable())
					work();
			});
			mThread.IsBackground = true;
			mThread.Start();

			Run(_ =>
			{
				mGame = new Game();
				GraphicsDeviceManager graphics = new GraphicsDeviceManager(mGame);
				graphics.PreferredBackBufferWidth = Width;
				graphics.PreferredBackBufferHeight = Height;
				// Initialises the game and creates the graphics device.
				mGame.RunOneFrame();
			});
		}

		public void Run(Action<Game> _work)
		{
			var done = new TaskCompletionSource<bool>();
			mWork.Add(() =>
			{
				try { _work(mGame); done.SetResult(true); }
				catch (Exception e) { done.SetException(e); }
			});
			done.Task.GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			Run(_game => _game.Dispose());
			mWork.CompleteAdding();
			mThread.Join();
		}
	}

	[CollectionDefinition("Graphics")]
	public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
	{
	}
}
