using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace CraftStudio.Tests
{
	/// <summary>
	/// The one thread of the test process that works with MonoGame: MonoGame takes the first thread
	/// that touches it for its UI thread for good, and refuses graphics work on any other.
	/// </summary>
	public static class GameThread
	{
		private static readonly BlockingCollection<Action> sWork = new BlockingCollection<Action>();

		static GameThread()
		{
			Thread thread = new Thread(() =>
			{
				foreach (Action work in sWork.GetConsumingEnumerable())
					work();
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Runs the work on the game thread and waits for it; its exception is rethrown here.
		/// </summary>
		public static void Run(Action _work)
		{
			var done = new TaskCompletionSource<bool>();
			sWork.Add(() =>
			{
				try { _work(); done.SetResult(true); }
				catch (Exception e) { done.SetException(e); }
			});
			done.Task.GetAwaiter().GetResult();
		}
	}
}
