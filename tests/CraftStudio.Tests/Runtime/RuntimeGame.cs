using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CraftStudio.Tests.Common;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioRuntime.InGame;
using Xunit;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// The runtime started on a game folder as Program starts it, its frames run one by one on the
	/// game thread. Only one game at a time, and the game changes the working directory (put back
	/// on Dispose): every test using it belongs to the "Runtime" collection.
	/// </summary>
	internal sealed class RuntimeGame : IDisposable
	{
		// What the platform's run loop does between frames and RunOneFrame does not: runs the
		// graphics work other threads (the map's background chunk builds) queued for the UI thread.
		private static readonly MethodInfo sRunUIThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
			.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

		public CraftStudioRuntime.CraftStudioRuntime Game { get; private set; }
		private string mstrPreviousDirectory;

		public RuntimeGame(string _strFolder, bool _bFullscreen = false)
		{
			mstrPreviousDirectory = Directory.GetCurrentDirectory();
			GameThread.Run(() => Game = new CraftStudioRuntime.CraftStudioRuntime(_strFolder, _bFullscreen));
		}

		public GameInstance Instance { get { return Game.GameInstance; } }

		/// <summary>
		/// The first frame also initialises the game: device, package, startup scene.
		/// </summary>
		public void RunFrames(int _iCount)
		{
			GameThread.Run(() =>
			{
				for (int i = 0; i < _iCount; i++)
				{
					Game.RunOneFrame();
					sRunUIThreadWork.Invoke(null, null);
				}
			});
		}

		/// <summary>
		/// Runs work that needs the graphics device (or must not race the game) on the game thread.
		/// </summary>
		public void Run(Action _work)
		{
			GameThread.Run(_work);
		}

		public GameObject Find(string _strName)
		{
			return Instance.NodeTree.NodesById.Values.First(_obj => _obj.Name == _strName);
		}

		/// <summary>
		/// Writes the sample game, changed by the caller first if need be, into a new temporary
		/// folder.
		/// </summary>
		public static string WriteSample(Action<SampleGame> _change = null)
		{
			SampleGame sample = SampleGame.Build();
			_change?.Invoke(sample);
			string strFolder = Path.Combine(Path.GetTempPath(), "cs-runtime-" + Guid.NewGuid());
			sample.Write(strFolder);
			return strFolder;
		}

		/// <summary>
		/// Writes the sample game with one more root object, named like the script, whose behavior
		/// runs the given script.
		/// </summary>
		public static string WriteSampleWithScript(string _strName, string _strContent)
		{
			return WriteSample(_sample =>
			{
				Script script = new Script(40, true, false);
				script.Content = _strContent;
				_sample.Assets.Add(new KeyValuePair<string, Asset>("Scripts/" + _strName, script));
				SceneNode node = new SceneNode(_sample.Scene.NodeTree, _sample.Scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, _strName, true);
				((ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
				_sample.Scene.NodeTree.AddNode(node);
			});
		}

		public void Dispose()
		{
			GameThread.Run(() => Game.Dispose());
			Directory.SetCurrentDirectory(mstrPreviousDirectory);
		}
	}

	[CollectionDefinition("Runtime", DisableParallelization = true)]
	public class RuntimeCollection
	{
	}
}
