using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLua;
using Xunit;
using Components = CraftStudioRuntime.InGame.Components;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// CS.Web requests to a listener on loopback: their callbacks run on the game thread, in the
	/// frames that follow the responses, and never between frames.
	/// </summary>
	[Collection("Runtime")]
	public class WebTests
	{
		const string WebScript = @"
function Behavior:Awake()
    self.calls = 0
    CS.Web.Get( ""http://127.0.0.1:PORT/data"", { x = 1 }, CS.Web.ResponseType.JSON, function( error, data )
        self.getError = error
        self.getData = data
        self.calls = self.calls + 1
    end )
    CS.Web.Post( ""http://127.0.0.1:PORT/echo"", { name = ""crate"" }, CS.Web.ResponseType.Text, function( error, text )
        self.postText = text
        self.calls = self.calls + 1
    end )
    CS.Web.Get( ""http://127.0.0.1:FREE_PORT/"", nil, CS.Web.ResponseType.JSON, function( error, data )
        self.failMessage = error.message
        self.failData = data
        self.calls = self.calls + 1
    end )
end
";

		[Fact]
		public void WebCallbacksRunOnTheGameThreadWithTheirData()
		{
			int iPort = FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
			listener.Start();
			int iAnswered = 0;
			// Answers wait until the first frame is over, however fast this machine is.
			ManualResetEventSlim firstFrameDone = new ManualResetEventSlim();
			new Thread(() =>
			{
				while (iAnswered < 2)
				{
					HttpListenerContext context = listener.GetContext();
					firstFrameDone.Wait();
					string strBody = context.Request.Url.AbsolutePath == "/data"
						? "{\"query\": \"" + context.Request.Url.Query + "\", \"count\": 3}"
						: new StreamReader(context.Request.InputStream).ReadToEnd();
					byte[] aBody = Encoding.UTF8.GetBytes(strBody);
					context.Response.OutputStream.Write(aBody, 0, aBody.Length);
					context.Response.Close();
					Interlocked.Increment(ref iAnswered);
				}
			}) { IsBackground = true }.Start();

			string strFolder = RuntimeGame.WriteSampleWithScript("Web", WebScript.Replace("FREE_PORT", FreePort().ToString()).Replace("PORT", iPort.ToString()));

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				// The first frame loads the scene, whose script sends the requests.
				game.RunFrames(1);
				firstFrameDone.Set();
				LuaTable self = game.Find("Web").GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;
				// The refused request may fail, and its callback run, within the first frame.
				long iCallsAfterFirstFrame = 0;
				game.Run(() => iCallsAfterFirstFrame = (long)self["calls"]);

				// While no frame runs, answered requests wait for the game thread.
				Stopwatch watch = Stopwatch.StartNew();
				while (iAnswered < 2 && watch.Elapsed < TimeSpan.FromSeconds(10))
					Thread.Sleep(10);
				Thread.Sleep(500);
				game.Run(() => Assert.Equal(iCallsAfterFirstFrame, self["calls"]));

				while (watch.Elapsed < TimeSpan.FromSeconds(20) && (long)self["calls"] < 3)
					game.RunFrames(1);
				listener.Stop();

				game.Run(() =>
				{
					Assert.Null(self["getError"]);
					LuaTable data = (LuaTable)self["getData"];
					Assert.Equal("?x=1", data["query"]);
					Assert.Equal(3.0, Convert.ToDouble(data["count"]));
					Assert.Equal("name=crate", self["postText"]);
					Assert.False(string.IsNullOrEmpty(self["failMessage"] as string));
					Assert.Null(self["failData"]);
				});
			}
		}

		static int FreePort()
		{
			TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int iPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return iPort;
		}
	}
}
