/*
 * Assembles the assets, controls and startup scene that GamePackageTests writes with
 * GamePackageWriter and then reads back. Build gives each asset a fixed id and appends it, with
 * its path name, to Assets. The scene's components refer to other assets by those ids, so ids must
 * stay distinct and referenced assets must exist before the scene is filled. Textures are PNG
 * bytes drawn with System.Drawing, and the visual script is wired node by node through AddNode and
 * AddPiece. Write creates the folder and hands everything to the writer, with the scene as the
 * startup scene.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework.Input;
using Xna = Microsoft.Xna.Framework;

namespace CraftStudio.Tests.Common
{
	/// <summary>
	/// Builds the sample game of tests/SampleGame: a scene whose camera sees a small map, a spinning
	/// two-node model with an animation, a text label and a Lua script driving both, and a second
	/// label counting frames through a visual script. Add an asset by appending it to Assets in
	/// Build.
	/// </summary>
	public class SampleGame
	{
		public const string Title = "Sample Game";

		/// <summary>
		/// Path names paired with assets, in the order Write passes them on; the package's asset
		/// order and names are checked against this list.
		/// </summary>
		public List<KeyValuePair<string, Asset>> Assets = new List<KeyValuePair<string, Asset>>();
		/// <summary>
		/// Written in list order; the package reads them back keyed by name.
		/// </summary>
		public List<GameControl> Controls = new List<GameControl>();
		/// <summary>
		/// Kept so tests can look up each asset's id and contents after Build.
		/// </summary>
		public TileSet TileSet;
		public Map Map;
		public Model Model;
		public ModelAnimation Animation;
		public CraftStudioCommon.ProjectData.Font Font;
		public Script Script;
		public Script VisualScript;
		public Scene Scene;

		/// <summary>
		/// The Lua source stored in the Spinner script; GamePackageTests compares the loaded
		/// Content with this exact string.
		/// </summary>
		public const string ScriptContent =
@"function Behavior:Awake()
    self.label = CraftStudio.FindGameObject( ""Label"" )
    self.frame = 0
end

function Behavior:Start()
    self.gameObject.modelRenderer:SetAnimation( CraftStudio.FindAsset( ""Models/Spin"", ""ModelAnimation"" ) )
end

function Behavior:Update()
    self.frame = self.frame + 1
    self.gameObject.transform:RotateLocalEulerAngles( Vector3:New( 0, 2, 0 ) )
    self.label.textRenderer:SetText( ""Frame "" .. self.frame )
end
";

		public static SampleGame Build()
		{
			SampleGame game = new SampleGame();

			// Ids used: tileset 0, map 1, model 2, animation 3, font 4, script 5, scene 6 and
			// visual script 7.
			game.TileSet = new TileSet(0, false);
			// Three 16-pixel tiles are drawn along the top row at x 0, 16 and 32; the rest stays
			// transparent.
			game.TileSet.Texture = MakeTexture(256, 256, gc =>
			{
				gc.FillRectangle(Brushes.ForestGreen, 0, 0, 16, 16);
				gc.FillRectangle(Brushes.Gray, 16, 0, 16, 16);
				gc.FillRectangle(Brushes.SaddleBrown, 32, 0, 16, 16);
			});
			game.TileSet.SetupDefaultBlockTypes();
			// Block type 2 is a slope.
			game.TileSet.BlockTypes[2].Shape = BlockShape.Slope;
			// The slope's quads unwrap Collapsed from 32,0, the third tile, at the tileset's tile
			// size.
			game.TileSet.BlockTypes[2].SetupUVQuads(BlockUVUnwrapMode.Collapsed, new Xna.Point(32, 0), game.TileSet.TileSize);
			game.Assets.Add(new KeyValuePair<string, Asset>("Blocks/Tiles", game.TileSet));

			// InitialBlockPosition is the world origin: a grass floor one block below it, spanning
			// three chunks along X, with a few stone cubes and slopes on it.
			game.Map = new Map(1, true, game.TileSet.Id);
			game.Map.SetBlockAt(Map.InitialBlockPosition, 0xFF, BlockOrientation.North);
			// A one-block-thick layer of block type 0 at y 15, from x -8 to 40 and z 8 to 24.
			game.Map.SetBlockCuboidAt(new IntVector3(-8, 15, 8), new IntVector3(40, 15, 24), 0, BlockOrientation.North);
			// A column of block type 1, two wide along X and two high along Y.
			game.Map.SetBlockCuboidAt(new IntVector3(11, 16, 12), new IntVector3(12, 17, 12), 1, BlockOrientation.North);
			game.Map.SetBlockAt(new IntVector3(13, 16, 12), 1, BlockOrientation.North);
			// GamePackageTests reads this block back as type 2 from both the package and the
			// reloaded map.
			game.Map.SetBlockAt(new IntVector3(14, 16, 12), 2, BlockOrientation.West);
			game.Map.SetBlockAt(new IntVector3(20, 16, 13), 2, BlockOrientation.East);
			game.Map.SetBlockAt(new IntVector3(20, 16, 14), 2, BlockOrientation.South);
			game.Assets.Add(new KeyValuePair<string, Asset>("Maps/Level", game.Map));

			game.Model = new Model(2, false);
			game.Model.Texture = MakeTexture(64, 32, gc =>
			{
				gc.FillRectangle(Brushes.SteelBlue, 0, 0, 64, 32);
				gc.FillRectangle(Brushes.Orange, 0, 0, 32, 16);
			});
			// The body is the model's root node, marked by the ushort.MaxValue parent; the head
			// hangs from it.
			ModelNode body = new ModelNode(game.Model.NodeTree, game.Model.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Body");
			game.Model.NodeTree.AddNode(body);
			ModelNode head = new ModelNode(game.Model.NodeTree, game.Model.NodeTree.GenerateNextNodeId(), body.NodeId, "Head");
			// An 8-pixel cube, so the Full unwrap from 8,8 lays its faces out in 8-pixel steps.
			head.Size = new IntVector3(8);
			// Node positions are in world units: 12 pixels up puts the head on the body.
			head.Position = new Xna.Vector3(0, 12, 0) * 0.0625f;
			head.SetupUVQuads(BlockUVUnwrapMode.Full, new Xna.Point(8, 8), true);
			game.Model.NodeTree.AddNode(head);

			game.Animation = new ModelAnimation(3);
			ModelNodeAnimation headAnimation = new ModelNodeAnimation();
			headAnimation.SetOrientationKeyFrame(0, Xna.Quaternion.Identity);
			// Over 15 frames the head turns Pi radians, half a turn, about Up, and at frame 15 it
			// sits 2 pixels higher, 2 × 0.0625 world units.
			headAnimation.SetOrientationKeyFrame(15, Xna.Quaternion.CreateFromAxisAngle(Xna.Vector3.Up, Xna.MathHelper.Pi));
			headAnimation.SetPositionKeyFrame(15, new Xna.Vector3(0, 2, 0) * 0.0625f);
			// Node animations are keyed by node name, so this key must match the model node named
			// Head.
			game.Animation.NodeAnimationByNodeNames["Head"] = headAnimation;
			game.Model.Animations.Add(game.Animation.Id);
			game.Assets.Add(new KeyValuePair<string, Asset>("Models/Robot", game.Model));
			// The Lua script finds the animation by this path name through FindAsset.
			game.Assets.Add(new KeyValuePair<string, Asset>("Models/Spin", game.Animation));

			game.Font = MakeFont(4);
			game.Assets.Add(new KeyValuePair<string, Asset>("Fonts/Mono", game.Font));

			game.Script = new Script(5, true, false);
			game.Script.Content = ScriptContent;
			game.Assets.Add(new KeyValuePair<string, Asset>("Scripts/Spinner", game.Script));

			game.VisualScript = MakeVisualScript(7);
			game.Assets.Add(new KeyValuePair<string, Asset>("Scripts/Counter", game.VisualScript));

			game.Scene = new Scene(6);
			SceneNode camera = game.AddSceneNode("Camera", new Xna.Vector3(0, 3, 9));
			// Pitch of −15 degrees; yaw and roll stay zero.
			camera.Transform.Orientation = Xna.Quaternion.CreateFromYawPitchRoll(0, Xna.MathHelper.ToRadians(-15), 0);
			camera.AddComponent(GameObjectComponentType.Camera);
			((MapRenderer)game.AddSceneNode("Map", Xna.Vector3.Zero).AddComponent(GameObjectComponentType.MapRenderer)).MapId = game.Map.Id;
			SceneNode model = game.AddSceneNode("Model", new Xna.Vector3(0, 1, 0));
			((ModelRenderer)model.AddComponent(GameObjectComponentType.ModelRenderer)).ModelId = game.Model.Id;
			((ScriptedBehavior)model.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = game.Script.Id;
			// The Lua script looks this object up by the name Label.
			SceneNode label = game.AddSceneNode("Label", new Xna.Vector3(0, 3, 0));
			TextRenderer text = (TextRenderer)label.AddComponent(GameObjectComponentType.TextRenderer);
			text.FontId = game.Font.Id;
			text.Text = "Hello";
			SceneNode counter = game.AddSceneNode("Counter", new Xna.Vector3(0, -0.4f, 3));
			TextRenderer counterText = (TextRenderer)counter.AddComponent(GameObjectComponentType.TextRenderer);
			counterText.FontId = game.Font.Id;
			((ScriptedBehavior)counter.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = game.VisualScript.Id;
			// The scene is appended last, after every asset its components point to.
			game.Assets.Add(new KeyValuePair<string, Asset>("Scenes/Main", game.Scene));

			// Control ids 0 and 1; D drives the axis positive and A negative.
			GameControl horizontal = new GameControl(0, "Horizontal");
			horizontal.PositiveKey = Keys.D;
			horizontal.NegativeKey = Keys.A;
			game.Controls.Add(horizontal);
			GameControl fire = new GameControl(1, "Fire");
			fire.Type = GameControl.ControlType.Button;
			fire.Source = GameControl.ControlSource.MouseButton;
			game.Controls.Add(fire);

			return game;
		}

		public void Write(string _strFolder)
		{
			Directory.CreateDirectory(_strFolder);
			// The scene's id is passed as the startup scene, together with the current script API
			// version.
			GamePackageWriter.Write(_strFolder, Title, Scene.Id, Project.CurrentScriptAPIVersion, Controls, Assets);
		}

		private SceneNode AddSceneNode(string _strName, Xna.Vector3 _vPosition)
		{
			// Each node is added at the scene root, with a fresh id from the scene's node tree.
			SceneNode node = new SceneNode(Scene.NodeTree, Scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, _strName, true);
			node.Transform.Position = _vPosition;
			Scene.NodeTree.AddNode(node);
			return node;
		}

		/// <summary>
		/// Counts its Updates into its object's text: self.ticks = 0 on Awake, then on each Update
		/// self.ticks = self.ticks + 1 and the text "Visual " .. self.ticks.
		/// </summary>
		private static Script MakeVisualScript(ushort _uiId)
		{
			Script script = new Script(_uiId, true);
			// A new script already holds event nodes; Awake and Update are picked out by the event
			// type in hole 0, and First throws if either is missing.
			ScriptNode awake = script.NodesById.Values.First(n => n.Data.NodeType == ScriptNodeType.Event && (ScriptNodeEventType)n.Data.HoleValues[0] == ScriptNodeEventType.Awake);
			ScriptNode update = script.NodesById.Values.First(n => n.Data.NodeType == ScriptNodeType.Event && (ScriptNodeEventType)n.Data.HoleValues[0] == ScriptNodeEventType.Update);

			// The holes list is the variable name followed by a pluggable slot for the value, so
			// the value plugs into hole 1.
			ScriptNode reset = AddNode(script, ScriptNodeType.SetValue, "self.ticks", new ScriptNodeHolePluggable());
			script.AttachNode(reset.NodeId, awake.NodeId, true);
			AddPiece(script, reset, 1, ScriptNodeType.NumberValue, 0.0);

			ScriptNode count = AddNode(script, ScriptNodeType.SetValue, "self.ticks", new ScriptNodeHolePluggable());
			script.AttachNode(count.NodeId, update.NodeId, true);
			// The holes of plus are the operator, the left operand and the right operand, so
			// self.ticks goes into hole 1 and 1 goes into hole 2.
			ScriptNode plus = AddPiece(script, count, 1, ScriptNodeType.BigFourOp, "+", new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
			AddPiece(script, plus, 1, ScriptNodeType.GetValue, "self.ticks");
			AddPiece(script, plus, 2, ScriptNodeType.NumberValue, 1.0);

			ScriptNode setText = AddNode(script, ScriptNodeType.TextRendererSetText, new ScriptNodeHolePluggable(), new ScriptNodeHoleString());
			// setText is attached after count with the flag false, unlike the nodes hung directly
			// under an event.
			script.AttachNode(setText.NodeId, count.NodeId, false);
			// Hole 0 of setText receives the TextRenderer component of self.gameObject, looked up
			// by type name.
			ScriptNode getText = AddPiece(script, setText, 0, ScriptNodeType.GameObjectGetComponent, new ScriptNodeHolePluggable(), new ScriptNodeHoleString { RawValue = "TextRenderer" });
			AddPiece(script, getText, 0, ScriptNodeType.GetValue, "self.gameObject");
			// Hole 1 of setText gets "Visual " joined with self.ticks.
			ScriptNode join = AddPiece(script, setText, 1, ScriptNodeType.Concatenate, new ScriptNodeHolePluggable(), new ScriptNodeHolePluggable());
			AddPiece(script, join, 0, ScriptNodeType.StringValue, "Visual ");
			AddPiece(script, join, 1, ScriptNodeType.GetValue, "self.ticks");
			return script;
		}

		private static ScriptNode AddNode(Script _script, ScriptNodeType _type, params object[] _holes)
		{
			// Every node is placed at Point.Zero; the hole values keep the order they were given
			// in.
			return _script.CreateNode(Xna.Point.Zero, new ScriptNodeData(_type, _holes.ToList()));
		}

		/// <summary>
		/// Creates a node and plugs it into hole _uiHole of _upNode, returning it so further pieces
		/// can plug into its own holes.
		/// </summary>
		private static ScriptNode AddPiece(Script _script, ScriptNode _upNode, byte _uiHole, ScriptNodeType _type, params object[] _holes)
		{
			ScriptNode node = AddNode(_script, _type, _holes);
			_script.AttachNodePiece(node.NodeId, _upNode.NodeId, _uiHole);
			return node;
		}

		/// <summary>
		/// ASCII 32-127 in 16x16 cells, 16 per row; each glyph advances 8 pixels.
		/// </summary>
		private static CraftStudioCommon.ProjectData.Font MakeFont(ushort _uiId)
		{
			CraftStudioCommon.ProjectData.Font font = new CraftStudioCommon.ProjectData.Font(_uiId, true);
			font.Texture = MakeTexture(256, 256, gc =>
			{
				gc.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				// Glyph c is drawn in cell ((c − 32) mod 16, (c − 32) div 16), offset 2,1 within
				// it; for 'A' (65), index 33 lands at x 18, y 33.
				using (var typeface = new System.Drawing.Font(FontFamily.GenericMonospace, 10, FontStyle.Bold, GraphicsUnit.Pixel))
					for (int c = 32; c < 128; c++)
						gc.DrawString(((char)c).ToString(), typeface, Brushes.White, (c - 32) % 16 * 16 + 2, (c - 32) / 16 * 16 + 1);
			});
			// Every glyph of the first range spans pixels 2 to 10 of its cell: the 2-pixel margin
			// used when drawing plus the 8-pixel advance.
			foreach (var info in font.CharacterRanges[0].CharacterInfos)
			{
				info.StartOffset = 2;
				info.EndOffset = 10;
			}
			return font;
		}

		/// <summary>
		/// Draws on a transparent 32-bit ARGB bitmap, encodes it as PNG and wraps the bytes in a
		/// project Texture.
		/// </summary>
		private static CraftStudioCommon.ProjectData.Texture MakeTexture(int _iWidth, int _iHeight, System.Action<Graphics> _draw)
		{
			using (Bitmap bitmap = new Bitmap(_iWidth, _iHeight, PixelFormat.Format32bppArgb))
			using (MemoryStream stream = new MemoryStream())
			{
				// The Graphics is closed before Save, so every drawing call has reached the bitmap
				// first.
				using (Graphics gc = Graphics.FromImage(bitmap))
				{
					gc.Clear(Color.Transparent);
					_draw(gc);
				}
				bitmap.Save(stream, ImageFormat.Png);
				return new CraftStudioCommon.ProjectData.Texture(stream.ToArray());
			}
		}
	}
}
