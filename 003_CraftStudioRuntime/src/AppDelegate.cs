/*
 * Ties the macOS app lifecycle to the game: launch builds and runs it with Program's path and
 * fullscreen settings, and termination lets it clean up.
 */
using MonoMac.Foundation;
using MonoMac.AppKit;
using Microsoft.Xna.Framework;

namespace CraftStudioRuntime
{
	internal class AppDelegate : NSApplicationDelegate
	{
		CraftStudioRuntime game;

		public AppDelegate()
		{
		}

		public override void FinishedLaunching (NSObject notification)
		{
			game = new CraftStudioRuntime (Program.Path, Program.Fullscreen);
			game.Run ();
		}

		public override void WillTerminate (NSNotification notification)
		{
			// The game is null if termination comes before FinishedLaunching has created it.
			if (game != null)
				game.DoExiting ();
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender)
		{
			return true;
		}
	}
}
