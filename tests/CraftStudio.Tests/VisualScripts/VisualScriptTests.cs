/*
 * Tests visual scripts. They build node graphs through the Script API, then save them in the
 * binary format, read them back, and check that nodes, links and rewritten bytes all match. The
 * generated Lua is run in a bare NLua state whose TestGlobals stubs record the calls the script
 * makes. Add creates a node from hole values in the order of its kind's holes. Piece plugs a node
 * into a numbered hole of another node. AttachNode chains statements: true attaches as the first
 * child of a block or event, and false attaches as the next statement. A last test hand-writes an
 * old format-8 file and checks that old node kinds are upgraded on read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;
using NLua;
using Xunit;

namespace CraftStudio.Tests.VisualScripts
{
	public class VisualScriptTests
	{
		// Just what the generated Lua calls: Behavior, Vector3:New, TextRenderer.Alignment and a game
		// object whose transform and components record their calls.
		const string TestGlobals = @"
Behavior = {}
Vector3 = {}
function Vector3:New( x, y, z ) return { x = x, y = y, z = z } end
TextRenderer = { Alignment = { Center = ""center"" } }
calls = {}
local components = {
    Camera = { SetFOV = function( self, fov ) calls.fov = fov end },
    TextRenderer = { SetAlignment = function( self, alignment ) calls.alignment = alignment end },
    Physics = { ApplyTorqueImpulse = function( self, v ) calls.torqueImpulse = v end } }
local transform = { SetPosition = function( self, v ) calls.position = v end }
Behavior.gameObject = { transform = transform, GetComponent = function( self, name ) return components[name] end }
ticks = 0
";

		/// <summary>
		/// Nodes are placed at Point.Zero because layout plays no part in these tests.
		/// </summary>
		static ScriptNode Add(Script _script, ScriptNodeType _type, params object[] _holes)
		{
			return _script.CreateNode(Point.Zero, new ScriptNodeData(_type, _holes.ToList()));
		}

		/// <summary>
		/// Hole indexes count from 0. SetValue takes the name in hole 0 and the value in hole 1,
		/// and a BigFourOp takes its operator in hole 0 and its operands in holes 1 and 2.
		/// </summary>
		static ScriptNode Piece(Script _script, ScriptNode _upNode, byte _uiHole, ScriptNodeType _type, params object[] _holes)
		{
			ScriptNode node = Add(_script, _type, _holes);
			_script.AttachNodePiece(node.NodeId, _upNode.NodeId, _uiHole);
			return node;
		}

		/// <summary>
		/// An unplugged pluggable hole; Piece later fills it, and any hole left empty becomes nil
		/// in the Lua.
		/// </summary>
		static ScriptNodeHolePluggable Empty() { return new ScriptNodeHolePluggable(); }

		/// <summary>
		/// Serializes the script into memory so the bytes can be compared before and after a round
		/// trip.
		/// </summary>
		static byte[] Save(Script _script)
		{
			MemoryStream stream = new MemoryStream();
			_script.Serialize(new BinaryWriter(stream));
			return stream.ToArray();
		}

		/// <summary>
		/// Finds the event node whose hole 0 holds the given event type; First throws if the script
		/// has none.
		/// </summary>
		static ScriptNode Event(Script _script, ScriptNodeEventType _eventType)
		{
			return _script.NodesById.Values.First(n => n.Data.NodeType == ScriptNodeType.Event && (ScriptNodeEventType)n.Data.HoleValues[0] == _eventType);
		}

		[Fact]
		public void VisualScriptSavedAndLoadedRunsAsLua()
		{
			// The Awake and Update event nodes are taken from the new script instead of being
			// added, which relies on the constructor creating them.
			Script script = new Script(3, true);
			ScriptNode awake = Event(script, ScriptNodeEventType.Awake);
			ScriptNode update = Event(script, ScriptNodeEventType.Update);

			// sum = ( 2 + 3 ) * 4
			ScriptNode setSum = Add(script, ScriptNodeType.SetValue, "sum", Empty());
			script.AttachNode(setSum.NodeId, awake.NodeId, true);
			// Trace: mul goes in setSum's hole 1, plus in mul's hole 1, 2 and 3 in plus, and 4 in
			// mul's hole 2, giving (2 + 3) * 4 = 20.
			ScriptNode mul = Piece(script, setSum, 1, ScriptNodeType.BigFourOp, "*", Empty(), Empty());
			ScriptNode plus = Piece(script, mul, 1, ScriptNodeType.BigFourOp, "+", Empty(), Empty());
			Piece(script, plus, 1, ScriptNodeType.NumberValue, 2.0);
			Piece(script, plus, 2, ScriptNodeType.NumberValue, 3.0);
			Piece(script, mul, 2, ScriptNodeType.NumberValue, 4.0);

			// if sum >= 20 then branch = "yes" else branch = "no" end
			ScriptNode ifNode = Add(script, ScriptNodeType.If, new ScriptNodeHoleBoolean());
			script.AttachNode(ifNode.NodeId, setSum.NodeId, false);
			// The Compare fills the If's condition hole. With sum = 20, 20 >= 20 holds, so branch
			// becomes "yes".
			ScriptNode compare = Piece(script, ifNode, 0, ScriptNodeType.Compare, ">=", Empty(), Empty());
			Piece(script, compare, 1, ScriptNodeType.GetValue, "sum");
			Piece(script, compare, 2, ScriptNodeType.NumberValue, 20.0);
			ScriptNode setYes = Add(script, ScriptNodeType.SetValue, "branch", Empty());
			script.AttachNode(setYes.NodeId, ifNode.NodeId, true);
			Piece(script, setYes, 1, ScriptNodeType.StringValue, "yes");
			ScriptNode elseNode = Add(script, ScriptNodeType.Else);
			// The Else is attached as the statement after the If, and setNo is attached inside it
			// as its first statement.
			script.AttachNode(elseNode.NodeId, ifNode.NodeId, false);
			ScriptNode setNo = Add(script, ScriptNodeType.SetValue, "branch", Empty());
			script.AttachNode(setNo.NodeId, elseNode.NodeId, true);
			Piece(script, setNo, 1, ScriptNodeType.StringValue, "no");

			// A vector literal, then a component call on what GetComponent returns
			ScriptNode setPosition = Add(script, ScriptNodeType.TransformSetPosition, Empty(), new ScriptNodeHoleVector3 { RawValue = new Vector3(1, 2.5f, -3) }, false);
			// setPosition follows the Else, so it and the calls chained after it run whichever
			// branch is taken.
			script.AttachNode(setPosition.NodeId, elseNode.NodeId, false);
			Piece(script, setPosition, 0, ScriptNodeType.GetValue, "self.gameObject");
			ScriptNode setFov = Add(script, ScriptNodeType.CameraSetFOV, Empty(), new ScriptNodeHoleNumber { RawValue = 60 });
			script.AttachNode(setFov.NodeId, setPosition.NodeId, false);
			ScriptNode getCamera = Piece(script, setFov, 0, ScriptNodeType.GameObjectGetComponent, Empty(), new ScriptNodeHoleString { RawValue = "Camera" });
			Piece(script, getCamera, 0, ScriptNodeType.GetValue, "self.gameObject");
			// An alignment piece in its hole, and an angular impulse
			ScriptNode setAlignment = Add(script, ScriptNodeType.TextRendererSetAlignment, Empty(), new ScriptNodeHoleTextAlignment());
			script.AttachNode(setAlignment.NodeId, setFov.NodeId, false);
			ScriptNode getText = Piece(script, setAlignment, 0, ScriptNodeType.GameObjectGetComponent, Empty(), new ScriptNodeHoleString { RawValue = "TextRenderer" });
			Piece(script, getText, 0, ScriptNodeType.GetValue, "self.gameObject");
			Piece(script, setAlignment, 1, ScriptNodeType.TextAlignment, "Center");
			ScriptNode spin = Add(script, ScriptNodeType.PhysicsApplyTorqueOrAngularImpulse, Empty(), true, new ScriptNodeHoleVector3 { RawValue = new Vector3(0, 4, 0) });
			script.AttachNode(spin.NodeId, setAlignment.NodeId, false);
			ScriptNode getPhysics = Piece(script, spin, 0, ScriptNodeType.GameObjectGetComponent, Empty(), new ScriptNodeHoleString { RawValue = "Physics" });
			Piece(script, getPhysics, 0, ScriptNodeType.GetValue, "self.gameObject");
			// Unplugged operands are nil: unplugged = ( nil == nil )
			ScriptNode setUnplugged = Add(script, ScriptNodeType.SetValue, "unplugged", Empty());
			script.AttachNode(setUnplugged.NodeId, spin.NodeId, false);
			// Both operands of the Compare are left unplugged, so the Lua evaluates nil == nil,
			// which is true.
			Piece(script, setUnplugged, 1, ScriptNodeType.Compare, "==", Empty(), Empty());

			// ticks = ticks + 1 on each Update
			ScriptNode setTicks = Add(script, ScriptNodeType.SetValue, "ticks", Empty());
			script.AttachNode(setTicks.NodeId, update.NodeId, true);
			ScriptNode inc = Piece(script, setTicks, 1, ScriptNodeType.BigFourOp, "+", Empty(), Empty());
			Piece(script, inc, 1, ScriptNodeType.GetValue, "ticks");
			Piece(script, inc, 2, ScriptNodeType.NumberValue, 1.0);

			byte[] saved = Save(script);
			Script read = (Script)Asset.Deserialize(3, saved);

			Assert.True(read.IsVisual);
			// The node ids, the node kinds, the up, down and child links and the hole an up node
			// uses must all survive the round trip.
			Assert.Equal(script.NodesById.Keys, read.NodesById.Keys);
			foreach (ScriptNode node in script.NodesById.Values)
			{
				ScriptNode readNode = read.NodesById[node.NodeId];
				Assert.Equal(node.Data.NodeType, readNode.Data.NodeType);
				Assert.Equal(new[] { node.UpNodeId, node.DownNodeId, node.ChildNodeId }, new[] { readNode.UpNodeId, readNode.DownNodeId, readNode.ChildNodeId });
				Assert.Equal(node.UpNodeHoleIndex, readNode.UpNodeHoleIndex);
			}
			// Writing the read script again must give the same bytes, so no field is lost or
			// changed on read.
			Assert.Equal(saved, Save(read));

			string lua = read.SerializeToLua(8);
			Assert.Equal(script.SerializeToLua(8), lua);

			using (Lua state = new Lua())
			{
				state.DoString(TestGlobals);
				state.DoString(lua, "visual");
				// Awake once, then Update twice, so ticks goes 0, 1, 2.
				state.DoString("Behavior:Awake() Behavior:Update() Behavior:Update()");

				Assert.Equal(20.0, Convert.ToDouble(state["sum"]));
				Assert.Equal("yes", state["branch"]);
				Assert.True((bool)state["unplugged"]);
				Assert.Equal(2.0, Convert.ToDouble(state["ticks"]));
				// NLua resolves dotted names such as "calls.fov" through nested tables.
				Assert.Equal(60.0, Convert.ToDouble(state["calls.fov"]));
				Assert.Equal("center", state["calls.alignment"]);
				Assert.Equal(4.0, Convert.ToDouble(state["calls.torqueImpulse.y"]));
				Assert.Equal(new[] { 1.0, 2.5, -3.0 }, new[] { "x", "y", "z" }.Select(c => Convert.ToDouble(state["calls.position." + c])));
			}
		}

		// Typed literal holes get values other than their defaults, so a value the reader drops
		// shows in the bytes written again.
		static object SampleHole(ScriptNodeHoleType _holeType, uint _uiPlugId)
		{
			// Every pluggable hole, the default case, points at the one shared GetValue "v" node,
			// so each hole of every kind is filled.
			switch (_holeType)
			{
				case ScriptNodeHoleType.EventType: return ScriptNodeEventType.Message;
				case ScriptNodeHoleType.StringValue: return "name";
				case ScriptNodeHoleType.NumberValue: return 1.5;
				case ScriptNodeHoleType.BooleanValue: return true;
				case ScriptNodeHoleType.MapBlockOrientationValue: return BlockOrientation.East;
				case ScriptNodeHoleType.String: return new ScriptNodeHoleString { RawValue = "a\"b\\c\nd" };
				case ScriptNodeHoleType.Number: return new ScriptNodeHoleNumber { RawValue = -0.25 };
				case ScriptNodeHoleType.Boolean: return new ScriptNodeHoleBoolean { RawValue = true };
				case ScriptNodeHoleType.Vector3: return new ScriptNodeHoleVector3 { RawValue = new Vector3(1, 2, 3) };
				case ScriptNodeHoleType.Quaternion: return new ScriptNodeHoleQuaternion { RawValue = new Quaternion(0.5f, -0.5f, 0.25f, 0.75f) };
				case ScriptNodeHoleType.MapBlockOrientation: return new ScriptNodeHoleMapBlockOrientation { RawValue = BlockOrientation.West };
				case ScriptNodeHoleType.TextAlignment: return new ScriptNodeHoleTextAlignment { RawValue = "Right" };
				case ScriptNodeHoleType.CameraProjectionMode: return new ScriptNodeHoleCameraProjectionMode { RawValue = "Orthographic" };
				case ScriptNodeHoleType.PhysicsBodyType: return new ScriptNodeHolePhysicsBodyType { RawValue = "Kinematic" };
				default: return new ScriptNodeHolePluggable { NodeId = _uiPlugId };
			}
		}

		[Fact]
		public void EveryNodeKindHasHolesItsLuaReadsAndRoundTrips()
		{
			Script script = new Script(4, true);
			ScriptNode value = Add(script, ScriptNodeType.GetValue, "v");
			List<ScriptNode> nodes = new List<ScriptNode>();
			// One node of every ScriptNodeType, with holes built from the hole types its
			// sNodeTypeInfos entry declares.
			foreach (ScriptNodeType type in Enum.GetValues(typeof(ScriptNodeType)))
			{
				List<ScriptNodeHoleType> holeTypes = ScriptNodeData.sNodeTypeInfos[type].HoleTypes;
				nodes.Add(Add(script, type, holeTypes.Select(h => SampleHole(h, value.NodeId)).ToArray()));
			}
			// The Lua of each kind casts its holes to what the table declares
			Dictionary<uint, string> luaById = nodes.ToDictionary(n => n.NodeId, n => n.SerializeToLua(script, 1, 11));
			Assert.Contains(luaById.Values, l => l.Contains("Quaternion:New( 0.5, -0.5, 0.25, 0.75 )"));
			Assert.Contains(luaById.Values, l => l.Contains(":SetAlignment( TextRenderer.Alignment.Right )"));
			Assert.Contains(luaById.Values, l => l.Contains(":SetBodyType( Physics.BodyType.Kinematic )"));
			Assert.Contains(luaById.Values, l => l.Contains(":SetFriction( -0.25 )"));
			Assert.Contains(luaById.Values, l => l.Contains("Map.BlockOrientation.West )"));
			// The string hole "a\"b\\c\nd" must come out as a Lua literal with its quote,
			// backslash and newline escaped.
			Assert.Contains(luaById.Values, l => l.Contains(":SetName( \"a\\\"b\\\\c\\nd\" )"));

			// Byte equality after save, read and save again shows the reader keeps every typed
			// hole value that SampleHole set.
			byte[] saved = Save(script);
			Script read = (Script)Asset.Deserialize(4, saved);
			Assert.Equal(saved, Save(read));
			foreach (ScriptNode node in nodes)
			{
				Assert.Equal(node.Data.NodeType, read.NodesById[node.NodeId].Data.NodeType);
				Assert.Equal(luaById[node.NodeId], read.NodesById[node.NodeId].SerializeToLua(read, 1, 11));
			}
		}

		/// <summary>
		/// Writes one node record in the layout this test uses: its id, its up id, a uint.MaxValue,
		/// its child id, a 255 byte, its position, its kind's name, and then the holes the caller
		/// writes.
		/// </summary>
		static void WriteNode(BinaryWriter _writer, uint _id, uint _up, uint _child, string _strType, Action _holes)
		{
			_writer.Write(_id);
			_writer.Write(_up);
			_writer.Write(uint.MaxValue);
			_writer.Write(_child);
			_writer.Write((byte)255);
			_writer.Write(new Point(10, -20));
			_writer.Write(_strType);
			_holes();
		}

		[Fact]
		public void FormatEightFileUpgradesConditionAndOperatorNodes()
		{
			// None (uint.MaxValue) marks a missing link or an unplugged hole.
			const uint None = uint.MaxValue;
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write((byte)ProjectEntryType.Script);
			w.Write((ushort)8);
			w.Write(true);
			w.Write((uint)9);
			w.Write((uint)9);
			// Update: if 2 * 3 < 7 then r = true or false end
			WriteNode(w, 0, None, 1, "Event", () => { w.Write("Update"); w.Write(""); });
			WriteNode(w, 1, 0, 5, "Condition", () => { w.Write(2u); w.Write((byte)0); });
			WriteNode(w, 2, 1, None, "CompareLessThan", () => { w.Write(3u); w.Write(4u); });
			WriteNode(w, 3, 2, None, "Multiply", () => { w.Write(6u); w.Write(7u); });
			WriteNode(w, 4, 2, None, "NumberValue", () => w.Write(7.0));
			WriteNode(w, 5, 1, None, "SetValue", () => { w.Write("r"); w.Write(8u); });
			WriteNode(w, 6, 3, None, "NumberValue", () => w.Write(2.0));
			WriteNode(w, 7, 3, None, "NumberValue", () => w.Write(3.0));
			WriteNode(w, 8, 5, None, "BooleanOr", () => { w.Write(None); w.Write((byte)1); w.Write(None); w.Write((byte)0); });
			w.Write((ushort)0);
			w.Write((ushort)0);

			Script script = (Script)Asset.Deserialize(5, stream.ToArray());

			// On read, each old kind becomes a current kind with its operator moved into hole 0:
			// Condition becomes If, CompareLessThan becomes Compare "<", Multiply becomes
			// BigFourOp "*", and BooleanOr becomes BooleanOp "or".
			Assert.Equal(ScriptNodeType.If, script.NodesById[1].Data.NodeType);
			Assert.Equal(ScriptNodeType.Compare, script.NodesById[2].Data.NodeType);
			Assert.Equal("<", script.NodesById[2].Data.HoleValues[0]);
			Assert.Equal(ScriptNodeType.BigFourOp, script.NodesById[3].Data.NodeType);
			Assert.Equal("*", script.NodesById[3].Data.HoleValues[0]);
			Assert.Equal(ScriptNodeType.BooleanOp, script.NodesById[8].Data.NodeType);
			Assert.Equal("or", script.NodesById[8].Data.HoleValues[0]);

			using (Lua state = new Lua())
			{
				state.DoString(TestGlobals);
				state.DoString(script.SerializeToLua(8), "visual");
				state.DoString("Behavior:Update()");
				Assert.True((bool)state["r"]);
			}
			// Saved again, the nodes carry their new kinds
			Script resaved = (Script)Asset.Deserialize(5, Save(script));
			Assert.Equal(ScriptNodeType.BigFourOp, resaved.NodesById[3].Data.NodeType);
			Assert.Equal(script.SerializeToLua(8), resaved.SerializeToLua(8));
		}
	}
}
