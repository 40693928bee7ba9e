using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CraftStudio.Tests.Common;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Xunit;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// Runs the runtime on a game whose script drives CS.Input and the Sound API and logs what it
	/// sees; needs an X display (Xvfb), xdotool, and ALSOFT_DRIVERS=null where there is no sound card.
	/// In the Runtime collection, so no other game window takes the typed text.
	/// </summary>
	[Collection("Runtime")]
	public class InputAndSoundTests : IDisposable
	{
		const string Title = "Input and sound";

		readonly string root = Path.Combine(Path.GetTempPath(), "inputandsound-" + Guid.NewGuid());

		// Frames run at 60 per second; the OGG lasts half a second.
		const string ScriptContent =
@"local function Log( text )
    print( ""log "" .. text )
    io.stdout:flush()
end

function Behavior:Awake()
    self.frame = 0
    self.ogg = CraftStudio.FindAsset( ""Sounds/Tone"" ):CreateInstance()
    self.wav = CraftStudio.FindAsset( ""Sounds/Beep"" ):CreateInstance()
    CraftStudio.Input.OnTextEntered( function( text )
        Log( ""typed "" .. text )
        CraftStudio.Exit()
    end )
end

function Behavior:Update()
    self.frame = self.frame + 1
    local ogg = self.ogg
    if self.frame == 1 then
        ogg:Play()
        self.wav:Play()
        Log( ""ogg "" .. tostring( ogg:GetState() ) .. "" wav "" .. tostring( self.wav:GetState() ) )
        CraftStudio.FindAsset( ""Sounds/Tone"" ):Play( 0.5, 0, 0 )
        CraftStudio.FindAsset( ""Sounds/Beep"" ):Play( 0.5, 0, 0 )
    elseif self.frame == 120 then
        Log( ""ogg "" .. tostring( ogg:GetState() ) .. "" wav "" .. tostring( self.wav:GetState() ) )
        ogg:SetLoop( true )
        ogg:Play()
    elseif self.frame == 240 then
        Log( ""ogg "" .. tostring( ogg:GetState() ) )
        ogg:Pause()
    elseif self.frame == 270 then
        Log( ""ogg "" .. tostring( ogg:GetState() ) )
        ogg:Resume()
    elseif self.frame == 300 then
        Log( ""ogg "" .. tostring( ogg:GetState() ) )
        ogg:Stop()
        Log( ""ogg "" .. tostring( ogg:GetState() ) )
        Log( ""ready"" )
    elseif self.frame == 1500 then
        CraftStudio.Exit()
    end
end
";

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void SoundsFollowTheirStateAndTypedTextReachesTheScript()
		{
			string gameDir = Path.Combine(root, "Game");
			Directory.CreateDirectory(gameDir);
			WriteGame(gameDir);

			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CraftStudioRuntime.dll"));
			info.ArgumentList.Add("--path=" + gameDir);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;

			List<string> log = new List<string>();
			string errors = "";
			using (Process game = Process.Start(info))
			{
				game.ErrorDataReceived += (s, e) => errors += e.Data + "\n";
				game.BeginErrorReadLine();
				string line;
				while ((line = game.StandardOutput.ReadLine()) != null)
				{
					if (!line.StartsWith("log "))
						continue;
					log.Add(line.Substring(4));
					if (line == "log ready")
					{
						// Focus the game's window and type into it.
						Run("xdotool", "search", "--sync", "--name", "^" + Title + "$", "windowfocus", "--sync", "type", "a");
					}
				}
				if (!game.WaitForExit(10000))
					game.Kill();
				game.WaitForExit();
			}

			// NLua shows an enum value as its name and number.
			Assert.True(new[] {
					"ogg Playing: 0 wav Playing: 0",
					// Both ended by themselves.
					"ogg Stopped: 2 wav Stopped: 2",
					// Looping, two seconds after it started.
					"ogg Playing: 0",
					"ogg Paused: 1",
					"ogg Playing: 0",
					"ogg Stopped: 2",
					"ready",
					"typed a",
				}.SequenceEqual(log), string.Join("\n", log) + "\n" + errors);
		}

		static void Run(string _strFile, params string[] _args)
		{
			ProcessStartInfo info = new ProcessStartInfo(_strFile, _args);
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
				Assert.True(process.WaitForExit(20000));
		}

		// A scene with one object running the script, an OGG and a WAV sound.
		static void WriteGame(string _strFolder)
		{
			string strData = Path.Combine(AppContext.BaseDirectory, "Runtime");
			Sound tone = new Sound(0, true);
			tone.ReplaceRawData(File.ReadAllBytes(Path.Combine(strData, "InputAndSoundTone.ogg")));
			Sound beep = new Sound(1, true);
			beep.ReplaceRawData(File.ReadAllBytes(Path.Combine(strData, "InputAndSoundBeep.wav")));

			Script script = new Script(2, true, false);
			script.Content = ScriptContent;

			Scene scene = new Scene(3);
			SceneNode node = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Player", true);
			((ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
			scene.NodeTree.AddNode(node);

			GamePackageWriter.Write(_strFolder, Title, scene.Id, Project.CurrentScriptAPIVersion, new List<GameControl>(),
				new List<KeyValuePair<string, Asset>> {
					new KeyValuePair<string, Asset>("Sounds/Tone", tone),
					new KeyValuePair<string, Asset>("Sounds/Beep", beep),
					new KeyValuePair<string, Asset>("Scripts/Player", script),
					new KeyValuePair<string, Asset>("Scenes/Main", scene),
				});
		}
	}
}
