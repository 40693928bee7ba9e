using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CraftStudio.Tests.Launcher
{
	public class LauncherTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid());

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void WithTheKeyTheGameInGameFolderStartsThere()
		{
			// A launcher folder: the launcher (copied to the test's output by its ProjectReference) and
			// a stand-in game under its name in Game/ that records its working directory.
			string launcherDir = Path.Combine(root, "Launcher");
			string gameDir = Path.Combine(launcherDir, "Game");
			Directory.CreateDirectory(gameDir);
			File.Copy(Path.Combine(AppContext.BaseDirectory, "CraftStudio.exe"), Path.Combine(launcherDir, "CraftStudio.exe"));
			string game = Path.Combine(gameDir, "CraftStudio.exe");
			string record = Path.Combine(root, "started.txt");
			File.WriteAllText(game, "#!/bin/sh\npwd -P > '" + record + "'\n");
			File.SetUnixFileMode(game, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

			// Mono keeps HKEY_LOCAL_MACHINE as lower-case folders under $MONO_REGISTRY_PATH/LocalMachine.
			string registry = Path.Combine(root, "registry");
			Directory.CreateDirectory(Path.Combine(registry, "LocalMachine", "software", "microsoft", "xna", "framework", "v4.0"));

			// Started from another folder than its own.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(launcherDir, "CraftStudio.exe") + "\"");
			info.UseShellExecute = false;
			info.WorkingDirectory = root;
			info.Environment["MONO_REGISTRY_PATH"] = registry;
			using (Process launcher = Process.Start(info))
			{
				Assert.True(launcher.WaitForExit(60000));
				Assert.Equal(0, launcher.ExitCode);
			}

			string started = "";
			for (int i = 0; i < 100 && started.Length == 0; i++)
			{
				Thread.Sleep(100);
				if (File.Exists(record))
					started = File.ReadAllText(record).Trim();
			}
			Assert.Equal(gameDir, started);
		}
	}
}
