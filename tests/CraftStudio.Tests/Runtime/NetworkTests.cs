/*
 * Runs a server game and a client game over loopback and checks, in order, what each side's script
 * saw. The client joins and sends Hello with a mixed table, the server answers with Reply carrying
 * the same table, and the client's Thanks makes the server drop it with the reason "bye". Both
 * scripts start with the Common prelude, so both sides dump tables in the same sorted form,
 * compared against Shown. The server script also connects to a port nobody serves, to check the
 * failure reason.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CraftStudio.Tests.Common;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Xunit;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// Two games talk over loopback through CS.Network as games do: the server game runs in-process
	/// (its script logs into its own fields), the client game is the runtime started as a separate
	/// process (its script prints). Needs an X display (Xvfb).
	/// </summary>
	[Collection("Runtime")]
	public class NetworkTests : IDisposable
	{
		/// <summary>
		/// Each run gets its own temp folder, and Dispose removes it along with both game packages.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "network-" + Guid.NewGuid());

		// Shared by both scripts: a table of every kind a message carries, and a sorted dump of one.
		const string Common =
@"local function Show( value )
    if type( value ) == ""number"" then
        return value == math.floor( value ) and string.format( ""%d"", value ) or tostring( value )
    elseif type( value ) == ""table"" then
        local keys = {}
        for key in pairs( value ) do table.insert( keys, key ) end
        table.sort( keys, function( a, b ) return tostring( a ) < tostring( b ) end )
        local parts = {}
        for _, key in ipairs( keys ) do table.insert( parts, Show( key ) .. ""="" .. Show( value[ key ] ) ) end
        return ""{"" .. table.concat( parts, "" "" ) .. ""}""
    end
    return tostring( value )
end

local function Payload()
    return { text = ""héllo"", count = 42, negative = -7, ratio = 0.25, yes = true, no = false,
        nested = { name = ""inner"", list = { 10, 20 } } }
end
";

		/// <summary>
		/// Payload as Show dumps it: keys sorted as strings, whole numbers without a decimal part,
		/// and the nested list keyed 1 and 2.
		/// </summary>
		const string Shown = "{count=42 negative=-7 nested={list={1=10 2=20} name=inner} no=false ratio=0.25 text=héllo yes=true}";

		/// <summary>
		/// SERVER_PORT and FREE_PORT are plain text placeholders, replaced before the game is
		/// written.
		/// </summary>
		const string ServerScript = Common +
@"function Behavior:Awake()
    self.log = """"
    self.gameObject.networkSync:Setup( 1 )
    CS.Network.Server.OnPlayerJoined( function( player )
        self.log = self.log .. ""joined "" .. Show( player ) .. ""\n""
    end )
    CS.Network.Server.OnPlayerLeft( function( id )
        self.log = self.log .. ""left "" .. Show( id ) .. ""\n""
        CS.Network.Server.Stop()
    end )
    CS.Network.Server.Start( SERVER_PORT )

    -- Nothing listens there.
    CS.Network.OnDisconnected( function( reason ) self.unreachable = reason end )
    CS.Network.Connect( ""127.0.0.1"", FREE_PORT, function() self.unreachable = ""connected"" end )
end

function Behavior:Hello( data, playerId )
    self.log = self.log .. ""hello "" .. Show( playerId ) .. "" "" .. Show( data ) .. ""\n""
    self.gameObject.networkSync:SendMessageToPlayers( ""Reply"", Payload(), { playerId } )
end
CS.Network.RegisterMessageHandler( Behavior.Hello, CS.Network.MessageSide.Server )

function Behavior:Thanks( data, playerId )
    CS.Network.Server.DisconnectPlayer( playerId, ""bye"" )
end
CS.Network.RegisterMessageHandler( Behavior.Thanks, CS.Network.MessageSide.Server )
";

		/// <summary>
		/// Each line the client logs carries a "log " prefix so the test can pick it out of other
		/// output, and the client exits on disconnect so the process ends by itself.
		/// </summary>
		const string ClientScript = Common +
@"local function Log( text )
    print( ""log "" .. text )
    io.stdout:flush()
end

function Behavior:Awake()
    self.gameObject.networkSync:Setup( 1 )
    CS.Network.OnDisconnected( function( reason )
        Log( ""disconnected "" .. reason )
        CS.Exit()
    end )
    CS.Network.Connect( ""127.0.0.1"", SERVER_PORT, function()
        Log( ""connected"" )
        self.gameObject.networkSync:SendMessageToServer( ""Hello"", Payload() )
    end )
end

function Behavior:Reply( data )
    Log( ""reply "" .. Show( data ) )
    self.gameObject.networkSync:SendMessageToServer( ""Thanks"" )
end
CS.Network.RegisterMessageHandler( Behavior.Reply, CS.Network.MessageSide.Players )
";

		public void Dispose()
		{
			// The folder is missing if the test failed before writing a game.
			if (Directory.Exists(root))
				Directory.Delete(root, true);
		}

		[Fact]
		public void GamesConnectExchangeMessagesAndDisconnect()
		{
			// Both ports are free when asked for: one for the server, and one nobody listens on.
			string serverPort = FreePort().ToString();
			string freePort = FreePort().ToString();
			string serverDir = WriteGame("Server", ServerScript.Replace("SERVER_PORT", serverPort).Replace("FREE_PORT", freePort));
			string clientDir = WriteGame("Client", ClientScript.Replace("SERVER_PORT", serverPort));

			List<string> clientLog = new List<string>();
			string errors = "";
			string serverLog = null;
			string unreachable = null;
			using (RuntimeGame server = new RuntimeGame(serverDir))
			{
				// The first frame loads the scene: the server listens from then on.
				server.RunFrames(1);
				// The server script's Lua self table, taken once the scene is loaded; its log and
				// unreachable fields are where that script records events.
				NLua.LuaTable self = server.Find("Sync").GetComponents(typeof(CraftStudioRuntime.InGame.Components.ScriptedBehavior))[0].LuaSelf;

				ProcessStartInfo info = new ProcessStartInfo("dotnet");
				info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CraftStudioRuntime.dll"));
				info.ArgumentList.Add("--path=" + clientDir);
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				using (Process client = Process.Start(info))
				{
					// Output and error events arrive on other threads, so both the list and the
					// errors string are updated under the clientLog lock; lines without the "log "
					// prefix are dropped.
					client.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("log ")) lock (clientLog) clientLog.Add(e.Data.Substring(4)); };
					client.ErrorDataReceived += (s, e) => { lock (clientLog) errors += e.Data + "\n"; };
					client.BeginOutputReadLine();
					client.BeginErrorReadLine();

					// The unreachable connection gives up after LiteNetLib's 5 s.
					Stopwatch watch = Stopwatch.StartNew();
					// Pumps server frames until the client has exited, the unreachable attempt has
					// reported and the server has logged the leave, or until 30 seconds pass; self
					// is read afresh on each check.
					while (watch.Elapsed < TimeSpan.FromSeconds(30) && !(client.HasExited && self["unreachable"] != null && ((string)self["log"]).Contains("left")))
						server.RunFrames(1);
					// Read whether or not the loop timed out, so the assertions can show what was
					// logged.
					serverLog = (string)self["log"];
					unreachable = self["unreachable"] as string;

					// A client still running is killed; the untimed WaitForExit also lets the
					// asynchronous output handlers finish before clientLog is read.
					if (!client.HasExited)
						client.Kill();
					client.WaitForExit();
				}
			}

			string context = "server:\n" + serverLog + "client:\n" + string.Join("\n", clientLog) + "\n" + errors;
			// The client must see exactly these three lines, in this order.
			Assert.True(new[] { "connected", "reply " + Shown, "disconnected bye" }.SequenceEqual(clientLog), context);
			// The first player gets id 0, with an empty name and not authenticated, and that id
			// appears again in the hello and the leave.
			Assert.Equal("joined {authenticated=false id=0 name=}\nhello 0 " + Shown + "\nleft 0\n", serverLog);
			// This is the reason passed to OnDisconnected for the connection attempt to the free
			// port.
			Assert.Equal("ConnectionFailed", unreachable);
		}

		static int FreePort()
		{
			// Binding to port 0 lets the system pick an unused UDP port; the socket is disposed
			// before the port is returned.
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		}

		// A scene with one object holding a network sync and the script.
		string WriteGame(string _strName, string _strScript)
		{
			string strFolder = Path.Combine(root, _strName);
			Directory.CreateDirectory(strFolder);

			Script script = new Script(0, true, false);
			script.Content = _strScript;

			Scene scene = new Scene(1);
			// ushort.MaxValue as parent makes "Sync" a root object, the name the test looks up
			// with Find.
			SceneNode node = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Sync", true);
			// The script's Awake reaches this component through networkSync.
			node.AddComponent(GameObjectComponentType.NetworkSync);
			((ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
			scene.NodeTree.AddNode(node);

			// The title is "Network " plus the name, and the packaged assets are just the script
			// and the scene.
			GamePackageWriter.Write(strFolder, "Network " + _strName, scene.Id, Project.CurrentScriptAPIVersion, new List<GameControl>(),
				new List<KeyValuePair<string, Asset>> {
					new KeyValuePair<string, Asset>("Scripts/Sync", script),
					new KeyValuePair<string, Asset>("Scenes/Main", scene),
				});
			return strFolder;
		}
	}
}
