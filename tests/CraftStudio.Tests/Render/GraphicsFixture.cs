using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace CraftStudio.Tests.Render
{
	/// <summary>
	/// One MonoGame game (window, GL context, back buffer) per test process, living on the game
	/// thread, since the GL context belongs to the thread that made it. Tests hand it their work.
	/// </summary>
	public sealed class GraphicsFixture : IDisposable
	{
		public const int Width = 160;
		public const int Height = 120;

		private Game mGame;

		public GraphicsFixture()
		{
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
			GameThread.Run(() => _work(mGame));
		}

		public void Dispose()
		{
			Run(_game => _game.Dispose());
		}
	}

	[CollectionDefinition("Graphics")]
	public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
	{
	}
}
