/*
 * End-to-end runtime tests. Each test writes the sample game to a temporary folder, sometimes with
 * extra assets or an extra root object whose behavior runs a given Lua script. It then starts a
 * RuntimeGame there, runs a few frames and inspects the object tree, the window or the Lua `self`
 * table of a behavior. Several tests read Lua values inside game.Run so the reads happen on the
 * game thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudio.Tests.Common;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioRuntime.InGame;
using Microsoft.Xna.Framework;
using NLua;
using Xunit;
using Components = CraftStudioRuntime.InGame.Components;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// Joining the "Runtime" collection puts these tests in the collection defined with
	/// parallelization disabled, so no two runtime games run at once.
	/// </summary>
	[Collection("Runtime")]
	public class RuntimeTests
	{
		[Fact]
		public void SampleGameRunsItsScriptsOnTheStartupScene()
		{
			// The change callback only records the built sample, so the assertions can compare
			// against its asset ids without altering the game.
			SampleGame sample = null;
			using (RuntimeGame game = new RuntimeGame(RuntimeGame.WriteSample(_sample => sample = _sample)))
			{
				// The first frame also loads the package and startup scene, so three frames give
				// the scripts at least one Update.
				game.RunFrames(3);

				Assert.Equal(SampleGame.Title, game.Game.Window.Title);
				GameObject model = game.Find("Model");
				// The text script's Start gave the model its animation; each Update counts a frame
				// into the label and turns the model by 2 degrees.
				Assert.Equal(sample.Animation.Id, model.GetComponent<Components.ModelRenderer>().GetAnimation().Id);
				string strText = game.Find("Label").GetComponent<Components.TextRenderer>().Renderer.Text;
				Assert.StartsWith("Frame ", strText);
				// The label holds "Frame N". For N = 3 the model should have turned 2 * 3 = 6
				// degrees of yaw.
				int iFrames = int.Parse(strText.Substring("Frame ".Length));
				Assert.True(iFrames >= 3);
				Quaternion qExpected = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(2 * iFrames), 0, 0);
				// q and -q give the same orientation, so the absolute dot product is compared to 1
				// within 0.0001 rather than the quaternions being compared for equality.
				Assert.True(Math.Abs(Quaternion.Dot(qExpected, model.Transform.Orientation)) > 0.9999f);
				// The visual script counts the same frames into its own label.
				Assert.Equal("Visual " + iFrames, game.Find("Counter").GetComponent<Components.TextRenderer>().Renderer.Text);
			}
		}

		[Fact]
		public void FolderWithoutGamePackageFailsNamingTheFile()
		{
			// An empty folder: constructing the game does not throw here, because the package is
			// only read on the first frame.
			string strFolder = Directory.CreateTempSubdirectory("cs-runtime-").FullName;
			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => game.RunFrames(1));
				// The exception must name the full path of GamePackage.dat inside the game folder,
				// not a relative name.
				Assert.Equal(Path.Combine(strFolder, "GamePackage.dat"), e.FileName);
			}
		}

		/// <summary>
		/// Awake stores each result in `self` so the test can read them afterwards.
		/// `self.undeclaredFails` is true when pcall reports that reading the undeclared global
		/// raised an error.
		/// </summary>
		const string ProbeScript = @"
function Behavior:Awake()
    local prefab = CS.FindAsset( ""Scenes/Prefab"", ""Scene"" )
    self.appended = CS.AppendScene( prefab )
    self.group = CS.Instantiate( ""Group"", prefab, self.gameObject )
    self.map = Map.LoadFromPackage( ""Maps/Level"" )
    self.blockID = self.map:GetBlockIDAt( -3, 0, -4 )
    self.gameObject.transform:LookAt( Vector3:New( 10, 10, 0 ) )
    self.undeclaredFails = not pcall( function() return undeclaredGlobal end )
end
";

		[Fact]
		public void ScriptsAppendScenesLoadMapsAndTurnTransforms()
		{
			SampleGame sample = null;
			// Adds a prefab scene with a single root "Crate" holding a child "Lid", a Probe object
			// running ProbeScript, and an "Empty" object whose behavior has no script. A parent id
			// of ushort.MaxValue puts a node at the root.
			string strFolder = RuntimeGame.WriteSample(_sample =>
			{
				sample = _sample;
				Scene prefab = new Scene(20);
				SceneNode crate = new SceneNode(prefab.NodeTree, prefab.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Crate", true);
				prefab.NodeTree.AddNode(crate);
				prefab.NodeTree.AddNode(new SceneNode(prefab.NodeTree, prefab.NodeTree.GenerateNextNodeId(), crate.NodeId, "Lid", true));
				_sample.Assets.Add(new KeyValuePair<string, Asset>("Scenes/Prefab", prefab));

				Script script = new Script(21, true, false);
				script.Content = ProbeScript;
				_sample.Assets.Add(new KeyValuePair<string, Asset>("Scripts/Probe", script));

				SceneNode probe = new SceneNode(_sample.Scene.NodeTree, _sample.Scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Probe", true);
				((CraftStudioCommon.ProjectData.Components.ScriptedBehavior)probe.AddComponent(CraftStudioCommon.ProjectData.Components.GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
				_sample.Scene.NodeTree.AddNode(probe);
				// A behavior with no script assigned.
				SceneNode empty = new SceneNode(_sample.Scene.NodeTree, _sample.Scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Empty", true);
				empty.AddComponent(CraftStudioCommon.ProjectData.Components.GameObjectComponentType.ScriptedBehavior);
				_sample.Scene.NodeTree.AddNode(empty);
			});

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				game.RunFrames(1);

				GameObject probe = game.Find("Probe");
				// Lua tables that wrap runtime objects keep the C# object under the key "inner",
				// which the casts below unwrap.
				LuaTable self = probe.GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;

				// AppendScene puts the scene's single root at the root and returns it; Instantiate
				// wraps the scene in a new object under the given parent.
				GameObject appended = (GameObject)((LuaTable)self["appended"])["inner"];
				Assert.Equal("Crate", appended.Name);
				Assert.Equal(ushort.MaxValue, appended.ParentNodeId);
				Assert.Equal("Lid", appended.Children.Single().Name);
				// Instantiate adds a level: Group, then Crate, then Lid, so Lid is two Single()
				// steps below the group.
				GameObject group = (GameObject)((LuaTable)self["group"])["inner"];
				Assert.Equal("Group", group.Name);
				Assert.Equal(probe.NodeId, group.ParentNodeId);
				Assert.Equal("Lid", group.Children.Single().Children.Single().Name);

				// The map is read again from the game folder's Data, under an id of its own.
				Map map = (Map)((LuaTable)self["map"])["inner"];
				Assert.NotEqual(sample.Map.Id, map.Id);
				Assert.True(game.Instance.ScriptAPI.LuaAssets.ContainsKey(map.Id));
				// The script's (-3, 0, -4) is read as an offset from Map.InitialBlockPosition, so
				// the expected block comes from the sample map at that sum.
				byte uiExpectedBlock = sample.Map.GetBlockIDAt(Map.InitialBlockPosition + new IntVector3(-3, 0, -4));
				Assert.NotEqual((byte)255, uiExpectedBlock);
				// Lua numbers reach C# as a numeric type other than byte, so they are converted
				// before comparing.
				Assert.Equal(uiExpectedBlock, Convert.ToByte(self["blockID"]));

				// LookAt turns the object's forward axis towards the point.
				Vector3 vForward = Vector3.Transform(Vector3.Forward, probe.Transform.GetGlobalOrientation());
				Assert.True(Vector3.Distance(Vector3.Normalize(new Vector3(10, 10, 0)), vForward) < 1e-4f);

				// API version 5 loads Strict.lua: reading an undeclared global fails.
				Assert.True((bool)self["undeclaredFails"]);

				// A behavior with no script gives the runtime object no ScriptedBehavior component
				// at all.
				Assert.Empty(game.Find("Empty").GetComponents(typeof(Components.ScriptedBehavior)));
			}
		}

		/// <summary>
		/// The first Update destroys the parent, then still finds its child through it and destroys
		/// that as well, all in one frame. Setting `self.parent` to nil stops later Updates from
		/// repeating this.
		/// </summary>
		const string DestroyScript = @"
function Behavior:Awake()
    self.parent = CS.CreateGameObject( ""Parent"" )
    CS.CreateGameObject( ""Child"", self.parent )
end

function Behavior:Update()
    if self.parent ~= nil then
        CS.Destroy( self.parent )
        CS.Destroy( self.parent:FindChild( ""Child"" ) )
        self.parent = nil
    end
end
";

		[Fact]
		public void ScriptsDestroyAParentAndItsChildInOneFrame()
		{
			using (RuntimeGame game = new RuntimeGame(RuntimeGame.WriteSampleWithScript("Destroyer", DestroyScript)))
			{
				game.RunFrames(3);
				Assert.DoesNotContain(game.Instance.NodeTree.NodesById.Values, _obj => _obj.Name == "Parent" || _obj.Name == "Child");
			}
		}

		// The first behavior adds a copy of itself, then sends Ping; its own Ping adds another copy.
		const string PingScript = @"
function Behavior:Awake()
    if self.copy == nil then
        self.gameObject:CreateScriptedBehavior( CS.FindAsset( ""Scripts/Receiver"", ""Script"" ), { copy = 1 } )
    end
end

function Behavior:Update()
    if self.copy == nil and not self.sent then
        self.sent = true
        self.gameObject:SendMessage( ""Ping"" )
    end
end

function Behavior:Ping()
    self.pinged = true
    if self.copy == nil then
        self.gameObject:CreateScriptedBehavior( CS.FindAsset( ""Scripts/Receiver"", ""Script"" ), { copy = 2 } )
    end
end
";

		[Fact]
		public void MessagesReachEveryBehaviorThoughAHandlerAddsOne()
		{
			// Trace: Awake of the original (copy nil) adds copy 1. The original's Update sends
			// Ping. The original's Ping adds copy 2. The copies never add or send, because
			// `self.copy` is set.
			using (RuntimeGame game = new RuntimeGame(RuntimeGame.WriteSampleWithScript("Receiver", PingScript)))
			{
				game.RunFrames(2);
				IList<Components.Component> behaviors = game.Find("Receiver").GetComponents(typeof(Components.ScriptedBehavior));
				game.Run(() =>
				{
					// Three behaviors are the original and the two copies. Both behaviors that
					// existed when Ping was sent must have received it; copy 2 is not checked.
					Assert.Equal(3, behaviors.Count);
					Assert.Equal(true, behaviors[0].LuaSelf["pinged"]);
					Assert.Equal(true, behaviors[1].LuaSelf["pinged"]);
				});
			}
		}

		/// <summary>
		/// Saves a nested table (string, number, boolean, an array item and a sub-table), loads it
		/// back under the same name, and uses pcall to catch the Save with an invalid name.
		/// </summary>
		const string StorageScript = @"
function Behavior:Awake()
    local progress = { name = ""Crate"", level = 3, done = true, items = { ""key"", pos = { x = 1.5 } } }
    CS.Storage.Save( ""Progress_1"", progress, function( error ) self.saveError = error end )
    CS.Storage.Load( ""Progress_1"", function( error, data ) self.loaded = data end )
    self.badSaved, self.badError = pcall( CS.Storage.Save, ""bad name!"", { a = 1 }, function() end )
end
";

		[Fact]
		public void ScriptsSaveAndLoadTablesUnderValidNamesOnly()
		{
			string strFolder = RuntimeGame.WriteSampleWithScript("Storage", StorageScript);
			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				game.RunFrames(1);
				LuaTable self = game.Find("Storage").GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;
				game.Run(() =>
				{
					Assert.Null(self["saveError"]);
					LuaTable loaded = (LuaTable)self["loaded"];
					Assert.Equal("Crate", loaded["name"]);
					Assert.Equal(3.0, Convert.ToDouble(loaded["level"]));
					Assert.Equal(true, loaded["done"]);
					LuaTable items = (LuaTable)loaded["items"];
					// Index 1 is the first item of the Lua array part; "pos" sits in the hash part
					// of the same table.
					Assert.Equal("key", items[1]);
					Assert.Equal(1.5, Convert.ToDouble(((LuaTable)items["pos"])["x"]));

					Assert.Equal(false, self["badSaved"]);
					// The Lua error surfaces as an exception whose inner exception carries the
					// "Invalid identifier" message.
					Assert.StartsWith("Invalid identifier", ((Exception)self["badError"]).InnerException.Message);
				});
				// The Storage folder must hold only Progress_1.cssave; the rejected name wrote
				// nothing.
				Assert.Equal(new[] { "Progress_1.cssave" }, Directory.GetFiles(Path.Combine(strFolder, "Storage")).Select(Path.GetFileName));
			}
		}

		const string ScreenScript = @"
function Behavior:Awake()
    CS.Screen.SetSize( 640, 360 )
    self.size = CS.Screen.GetSize()
end
";

		[Fact]
		public void ScriptsResizeTheScreen()
		{
			using (RuntimeGame game = new RuntimeGame(RuntimeGame.WriteSampleWithScript("Screen", ScreenScript)))
			{
				game.RunFrames(1);
				LuaTable self = game.Find("Screen").GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;
				game.Run(() =>
				{
					LuaTable size = (LuaTable)self["size"];
					Assert.Equal(640.0, Convert.ToDouble(size["x"]));
					Assert.Equal(360.0, Convert.ToDouble(size["y"]));
					// The size returned to Lua and the window's client size must both match what
					// SetSize asked for.
					Assert.Equal(new Point(640, 360), game.Game.Window.ClientBounds.Size);
				});
			}
		}
	}
}
