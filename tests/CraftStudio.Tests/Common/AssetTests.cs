/*
 * Checks that each project asset type comes back unchanged from a save and load. RoundTrip writes
 * an asset (and a map's chunks) to a temporary file, loads it through Asset.LoadFromFile with the
 * type code looked up from T, and each test then compares the fields it set. Other tests hand
 * Asset.Deserialize bytes taken from GamePackageWriter.GetBytes or written by hand with
 * BinaryWriter, to check that old scene formats still load and that cut-short or too-new data is
 * refused. The tests share no state: each round trip uses a fresh file name and deletes its files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Lidgren.Network;
using Xunit;
using Font = CraftStudioCommon.ProjectData.Font;
using Xna = Microsoft.Xna.Framework;

namespace CraftStudio.Tests.Common
{
	public class AssetTests
	{
		/// <summary>
		/// Saves with SaveToFile (a map's chunks beside it) and reads back with Asset.LoadFromFile.
		/// </summary>
		private static T RoundTrip<T>(T _asset) where T : Asset
		{
			// The Guid gives each round trip its own file, and the chunk file takes the same name
			// plus "chunks".
			string strPath = Path.Combine(Path.GetTempPath(), "cs-asset-" + Guid.NewGuid());
			try
			{
				_asset.SaveToFile(strPath);
				(_asset as Map)?.SaveChunksToFile(strPath + "chunks");
				// The type code is looked up by the static type T, so T must be the asset's
				// concrete class.
				T result = (T)Asset.LoadFromFile(_asset.Id, Asset.AssetTypeMap[typeof(T)], strPath);
				Assert.Equal(_asset.Id, result.Id);
				return result;
			}
			finally
			{
				// File.Delete does nothing when the file is missing, so deleting the chunk file is
				// harmless for assets that are not maps.
				File.Delete(strPath);
				File.Delete(strPath + "chunks");
			}
		}

		[Fact]
		public void DocumentScriptSoundAndSpriteRoundTrip()
		{
			Document document = new Document(1, true);
			document.Content = "Notes";
			document.LatestStateIndex = 7;
			Document documentBack = RoundTrip(document);
			Assert.Equal("Notes", documentBack.Content);
			// Loading from disk drops the transient state.
			Assert.Equal(0, documentBack.LatestStateIndex);

			Script script = new Script(2, true, false);
			script.Content = "function Behavior:Update() end";
			ScriptProperty property = script.CreateScriptProperty();
			// The type is set before the default value so that the number 2.5 is kept; the
			// property keeps the name CreateScriptProperty gave it, which comes back as "NewVar".
			script.SetScriptPropertyType(property.Id, ScriptProperty.ScriptPropertyType.Number);
			script.SetScriptPropertyDefaultValue(property.Id, false, 2.5, null);
			Script scriptBack = RoundTrip(script);
			Assert.False(scriptBack.IsVisual);
			Assert.Equal(script.Content, scriptBack.Content);
			Assert.Equal("NewVar", scriptBack.ScriptPropertiesById[property.Id].PropertyName);
			Assert.Equal(2.5, scriptBack.ScriptProperties.Single().DefaultValue.NumberValue);

			Sound sound = new Sound(3, true);
			sound.ReplaceRawData(new byte[] { 1, 2, 3 });
			Assert.Equal(new byte[] { 1, 2, 3 }, RoundTrip(sound).RawData);

			// A Sprite has nothing set, so only the type that comes back is checked.
			Assert.IsType<Sprite>(RoundTrip(new Sprite(4)));
		}

		[Fact]
		public void FontRoundTrip()
		{
			Font font = new Font(1, true);
			font.BaseCharacterWidth = 8;
			font.CharacterRanges[0].CharacterInfos[1].StartOffset = 2;
			font.CharacterRanges[0].CharacterInfos[1].EndOffset = 6;
			// The asserts expect the first range to start at 32 and hold 96 entries (indices 0 to
			// 95), so index 96 lands on the first entry of this added 200–201 range.
			font.CharacterRanges.Add(new Font.CharacterRange(200, 201));

			Font back = RoundTrip(font);

			Assert.Equal(8, back.BaseCharacterWidth);
			Assert.Equal(new uint[] { 32, 200 }, back.CharacterRanges.Select(r => r.StartCharacter));
			Assert.Equal(2, back.GetCharacterInfoAtIndex(1).StartOffset);
			Assert.Equal(6, back.GetCharacterInfoAtIndex(1).EndOffset);
			Assert.Same(back.CharacterRanges[1].CharacterInfos[0], back.GetCharacterInfoAtIndex(96));
			// The texture is compared byte for byte, so it must be saved and loaded unchanged.
			Assert.Equal(font.Texture.RawData, back.Texture.RawData);
		}

		[Fact]
		public void TileSetRoundTripWithEditedTexture()
		{
			TileSet tileSet = new TileSet(1, true, 16);
			BlockType slope = tileSet.BlockTypes[3];
			slope.Shape = BlockShape.Slope;
			// A base near the left edge gives negative offsets.
			slope.SetupUVQuads(BlockUVUnwrapMode.Full, new Xna.Point(8, 48), tileSet.TileSize);
			// Transforms are flags and combine with |; the whole array is compared after loading.
			slope.UVQuadTransforms[1] = BlockUVQuadTransform.Rotate90 | BlockUVQuadTransform.MirrorHorizontal;

			// The 2 by 2 rect from (0, 0) covers texels 0 and 1 on each axis, so (1, 1) reads back
			// red while (2, 2) does not.
			tileSet.SetTexelRect(new Xna.Rectangle(0, 0, 2, 2), Color.Red);
			using (Bitmap patch = new Bitmap(2, 2))
			using (MemoryStream png = new MemoryStream())
			{
				patch.SetPixel(0, 0, Color.Blue);
				patch.SetPixel(1, 1, Color.Blue);
				patch.Save(png, ImageFormat.Png);
				// The patch goes in with its corner at (10, 20), so its blue pixel (1, 1) reads
				// back at (11, 21).
				tileSet.Texture.SetRect(10, 20, png.ToArray());
			}
			// The resize comes after both edits, so the round trip also checks that they survive
			// it.
			tileSet.Texture.SetSize(300, 260);

			TileSet back = RoundTrip(tileSet);

			Assert.Equal(BlockShape.Slope, back.BlockTypes[3].Shape);
			Assert.Equal(BlockUVUnwrapMode.Full, back.BlockTypes[3].UVUnwrapMode);
			Assert.Equal(slope.UVQuadOffsets, back.BlockTypes[3].UVQuadOffsets);
			Assert.Contains(back.BlockTypes[3].UVQuadOffsets, p => p.X < 0);
			Assert.Equal(slope.UVQuadTransforms, back.BlockTypes[3].UVQuadTransforms);
			// Block 200 is never edited, so its default offsets must come back too.
			Assert.Equal(tileSet.BlockTypes[200].UVQuadOffsets, back.BlockTypes[200].UVQuadOffsets);

			Bitmap image = back.Texture.Image;
			Assert.Equal(new Size(300, 260), image.Size);
			Assert.Equal(Color.Red.ToArgb(), image.GetPixel(1, 1).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(11, 21).ToArgb());
			Assert.Equal(Color.White.ToArgb(), image.GetPixel(2, 2).ToArgb());
			// Space added by SetSize is white.
			Assert.Equal(Color.White.ToArgb(), image.GetPixel(290, 250).ToArgb());
		}

		[Fact]
		public void MapRoundTripWithItsChunks()
		{
			// The third argument comes back as TileSetId.
			Map map = new Map(1, true, 5);
			// The asserts expect chunk key (-1, 0, 1) for this block: x -1 falls in chunk -1
			// rather than 0.
			map.SetBlockAt(new IntVector3(-1, 0, 40), 2, BlockOrientation.East);
			// The asserts expect the cuboid to fill (2, 1, 1) as well as (3, 2, 1), while (0, 1,
			// 1) reads 0xFF.
			map.SetBlockCuboidAt(new IntVector3(3, 2, 1), new IntVector3(1, 1, 1), 4, BlockOrientation.South);

			Map back = RoundTrip(map);

			Assert.Equal(5, back.TileSetId);
			Assert.Equal(map.Chunks.Keys.OrderBy(k => k.X), back.Chunks.Keys.OrderBy(k => k.X));
			Assert.Contains(new IntVector3(-1, 0, 1), back.Chunks.Keys);
			Assert.Equal(2, back.GetBlockIDAt(new IntVector3(-1, 0, 40)));
			Assert.Equal(BlockOrientation.East, back.GetBlockOrientationAt(new IntVector3(-1, 0, 40)));
			Assert.Equal(4, back.GetBlockIDAt(new IntVector3(2, 1, 1)));
			Assert.Equal(BlockOrientation.South, back.GetBlockOrientationAt(new IntVector3(3, 2, 1)));
			// A new map already holds block 0 at Map.InitialBlockPosition, and that block must be
			// saved as well.
			Assert.Equal(0, back.GetBlockIDAt(Map.InitialBlockPosition));
			Assert.Equal(0xFF, back.GetBlockIDAt(new IntVector3(0, 1, 1)));

			// A map stream cut short inside its chunk data does not load.
			byte[] data = GamePackageWriter.GetBytes(map);
			Assert.Throws<InvalidDataException>(() => Asset.Deserialize(1, data.Take(data.Length - 10).ToArray()));
		}

		[Fact]
		public void ModelAndAnimationRoundTrip()
		{
			Model model = new Model(1, true);
			// ushort.MaxValue as the parent id makes Body a root node; RootNodes.Single() later
			// finds it, with Head as its only child.
			ModelNode body = new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Body");
			model.NodeTree.AddNode(body);
			ModelNode head = new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), body.NodeId, "Head");
			head.Size = new IntVector3(4, 8, 2);
			head.Position = new Xna.Vector3(1, 2, 3);
			head.Orientation = Xna.Quaternion.CreateFromYawPitchRoll(0.5f, 0.25f, 0f);
			// A base of (1, 1) near the corner gives some negative offsets, as asserted after
			// loading, so the format must keep signed values.
			head.SetupUVQuads(BlockUVUnwrapMode.Full, new Xna.Point(1, 1), true);
			head.UVQuadTransforms[2] = BlockUVQuadTransform.Rotate180;
			model.NodeTree.AddNode(head);
			// The model lists animation entry 7, the same id the ModelAnimation below is created
			// with.
			model.Animations.Add(7);

			Model back = RoundTrip(model);

			// The node id counter is saved along with the nodes.
			Assert.Equal(model.NodeTree.NextNodeId, back.NodeTree.NextNodeId);
			ModelNode headBack = back.NodeTree.RootNodes.Single().Children.Single();
			Assert.Equal("Head", headBack.Name);
			Assert.Equal(head.Size, headBack.Size);
			Assert.Equal(head.Position, headBack.Position);
			Assert.Equal(head.Orientation, headBack.Orientation);
			Assert.Equal(head.UVQuadOffsets, headBack.UVQuadOffsets);
			Assert.Contains(headBack.UVQuadOffsets, p => p.X < 0);
			Assert.Equal(head.UVQuadTransforms, headBack.UVQuadTransforms);
			Assert.Equal(new ushort[] { 7 }, back.Animations);

			ModelAnimation animation = new ModelAnimation(7);
			animation.Duration = 45;
			animation.HoldLastKeyframe = true;
			ModelNodeAnimation nodeAnimation = new ModelNodeAnimation();
			nodeAnimation.SetPositionKeyFrame(10, new Xna.Vector3(0, 1, 0));
			nodeAnimation.SetOrientationKeyFrame(5, head.Orientation);
			// The negative component checks that block size deltas are stored signed.
			nodeAnimation.SetBlockSizeKeyFrame(20, new IntVector3(-1, 2, 0));
			nodeAnimation.SetPivotOffsetKeyFrame(0, new Xna.Vector3(0.5f, 0, 0));
			nodeAnimation.SetScaleKeyFrame(30, new Xna.Vector3(2, 2, 2));
			// The interpolation mode is changed on the key frame that SetScaleKeyFrame created at
			// frame 30.
			nodeAnimation.ScaleKeyFrames[30].InterpolationMode = InterpolationMode.Linear;
			// Node animations are keyed by node name, not node id, so "Head" must match the model
			// node's name.
			animation.NodeAnimationByNodeNames["Head"] = nodeAnimation;

			ModelAnimation animationBack = RoundTrip(animation);

			Assert.Equal(45, animationBack.Duration);
			Assert.True(animationBack.HoldLastKeyframe);
			ModelNodeAnimation nodeBack = animationBack.NodeAnimationByNodeNames["Head"];
			Assert.Equal(new Xna.Vector3(0, 1, 0), nodeBack.PositionKeyFrames[10].Delta);
			Assert.Equal(head.Orientation, nodeBack.OrientationKeyFrames[5].Delta);
			Assert.Equal(new IntVector3(-1, 2, 0), nodeBack.BlockSizeKeyFrames[20].Delta);
			Assert.Equal(new Xna.Vector3(0.5f, 0, 0), nodeBack.PivotOffsetKeyFrames[0].Delta);
			Assert.Equal(InterpolationMode.Linear, nodeBack.ScaleKeyFrames[30].InterpolationMode);
		}

		[Fact]
		public void SceneRoundTripWithEveryComponentType()
		{
			Scene scene = new Scene(1);
			// As in the model test, ushort.MaxValue as parent id makes this a root node.
			SceneNode parent = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Parent", true);
			scene.NodeTree.AddNode(parent);
			SceneNode node = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), parent.NodeId, "Child", true);
			scene.NodeTree.AddNode(node);
			node.Transform.Position = new Xna.Vector3(1, 2, 3);
			node.Transform.Scale = new Xna.Vector3(2, 2, 2);
			node.Transform.Orientation = Xna.Quaternion.CreateFromAxisAngle(Xna.Vector3.Up, 1f);
			// AddComponent returns the base type, so each component is cast to set its own fields.
			Camera camera = (Camera)node.AddComponent(GameObjectComponentType.Camera);
			camera.ProjectionMode = Camera.CameraProjectionMode.Orthographic;
			camera.FOV = 60;
			camera.RenderViewportPosition = new Xna.Vector2(0.5f, 0);
			((ModelRenderer)node.AddComponent(GameObjectComponentType.ModelRenderer)).ModelId = 3;
			MapRenderer mapRenderer = (MapRenderer)node.AddComponent(GameObjectComponentType.MapRenderer);
			mapRenderer.MapId = 4;
			mapRenderer.Opacity = 0.5f;
			TextRenderer text = (TextRenderer)node.AddComponent(GameObjectComponentType.TextRenderer);
			text.FontId = 5;
			text.Text = "Hi";
			text.Alignment = TextAlignment.Right;
			ScriptedBehavior behavior = (ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior);
			behavior.ScriptId = 6;
			behavior.ScriptPropertyValuesById[2] = new ScriptPropertyValue { StringValue = "s", NumberValue = 4, BooleanValue = true };
			Physics physics = (Physics)node.AddComponent(GameObjectComponentType.Physics);
			physics.BodyType = Physics.RigidBodyType.Kinematic;
			physics.ColliderType = Physics.PhysicsColliderType.Map;
			physics.MapId = 4;
			physics.FreezeRotation[1] = true;
			// TileSetId is set only through a message: a type byte, then a ushort 7. The buffer's
			// read position is still 0, so ApplyMessage reads back from the type byte.
			NetBuffer message = new NetBuffer();
			message.Write((byte)Physics.MessageType.SetTileSetId);
			message.Write((ushort)7);
			physics.ApplyMessage(message);
			// NetworkSync has nothing set; only its type and id are compared below.
			node.AddComponent(GameObjectComponentType.NetworkSync);

			Scene back = RoundTrip(scene);

			SceneNode nodeBack = back.NodeTree.RootNodes.Single().Children.Single();
			Assert.Equal("Child", nodeBack.Name);
			// Comparing the type and id sequences checks that components keep both their order and
			// their ids.
			Assert.Equal(node.AllComponents.Select(c => c.GetType()), nodeBack.AllComponents.Select(c => c.GetType()));
			Assert.Equal(node.AllComponents.Select(c => c.ComponentId), nodeBack.AllComponents.Select(c => c.ComponentId));
			Assert.Equal(node.Transform.Position, nodeBack.Transform.Position);
			Assert.Equal(node.Transform.Scale, nodeBack.Transform.Scale);
			Assert.Equal(node.Transform.Orientation, nodeBack.Transform.Orientation);
			Camera cameraBack = nodeBack.AllComponents.OfType<Camera>().Single();
			Assert.Equal(Camera.CameraProjectionMode.Orthographic, cameraBack.ProjectionMode);
			Assert.Equal(60, cameraBack.FOV);
			Assert.Equal(new Xna.Vector2(0.5f, 0), cameraBack.RenderViewportPosition);
			Assert.Equal(3, nodeBack.AllComponents.OfType<ModelRenderer>().Single().ModelId);
			Assert.Equal(0.5f, nodeBack.AllComponents.OfType<MapRenderer>().Single().Opacity);
			TextRenderer textBack = nodeBack.AllComponents.OfType<TextRenderer>().Single();
			// Tuples compare the three fields in a single assert.
			Assert.Equal(("Hi", (ushort)5, TextAlignment.Right), (textBack.Text, textBack.FontId, textBack.Alignment));
			ScriptedBehavior behaviorBack = nodeBack.AllComponents.OfType<ScriptedBehavior>().Single();
			Assert.Equal(6, behaviorBack.ScriptId);
			Assert.Equal(("s", 4.0, true), (behaviorBack.ScriptPropertyValuesById[2].StringValue, behaviorBack.ScriptPropertyValuesById[2].NumberValue, behaviorBack.ScriptPropertyValuesById[2].BooleanValue));
			Physics physicsBack = nodeBack.AllComponents.OfType<Physics>().Single();
			Assert.Equal((Physics.RigidBodyType.Kinematic, Physics.PhysicsColliderType.Map, (ushort)4), (physicsBack.BodyType, physicsBack.ColliderType, physicsBack.MapId));
			// FreezeRotation holds one flag per axis, and only index 1 was set.
			Assert.Equal(new[] { false, true, false }, physicsBack.FreezeRotation);

			// Entries renumbered: every id the components hold follows.
			back.UpdateAssetReferences(new Dictionary<ushort, ushort> { { 3, 30 }, { 4, 40 }, { 7, 70 } });
			// The tile set id set by message follows the renumbering too: 7 becomes 70.
			Assert.Equal((ushort)70, physicsBack.TileSetId);
			Assert.Equal((ushort)40, physicsBack.MapId);
		}

		[Fact]
		public void OldSceneFormatsGiveNewComponentsTheirOwnIds()
		{
			// Version 1 holds the transform's fields alone, version 3 a transform component with
			// its id; neither stores the next component id.
			foreach (ushort uiVersion in new ushort[] { 1, 3 })
			{
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write((byte)ProjectEntryType.Scene);
				writer.Write(uiVersion);
				writer.Write((ushort)1);
				writer.Write((ushort)1);
				writer.Write((ushort)0);
				writer.Write(ushort.MaxValue);
				writer.Write("Old");
				// Only version 3 writes a component count, id and type before the nine floats.
				if (uiVersion == 3)
				{
					writer.Write((byte)1);
					writer.Write((ushort)0);
					writer.Write((byte)GameObjectComponentType.Transform);
				}
				// The first three floats come back as Transform.Position.
				foreach (float f in new float[] { 1, 2, 3, 1, 1, 1, 0, 0, 0 })
					writer.Write(f);

				SceneNode node = ((Scene)Asset.Deserialize(1, stream.ToArray())).NodeTree.RootNodes.Single();
				// The camera is added after loading, so it must get id 1 and not reuse the
				// transform's 0.
				node.AddComponent(GameObjectComponentType.Camera);

				Assert.Equal(new ushort[] { 0, 1 }, node.AllComponents.Select(c => c.ComponentId));
				Assert.True(node.TryGetComponentById(0, out Component transform));
				Assert.Same(node.Transform, transform);
				Assert.Equal(new Xna.Vector3(1, 2, 3), node.Transform.Position);
			}
		}

		[Fact]
		public void TooNewFormatIsRejected()
		{
			Asset[] assets = { new Document(1, true), new Font(1, true), new Map(1, true), new Model(1, true), new ModelAnimation(1),
				new Scene(1), new Script(1, true, false), new TileSet(1, true) };
			foreach (Asset asset in assets)
			{
				byte[] data = GamePackageWriter.GetBytes(asset);
				// The format version follows the type byte.
				BitConverter.GetBytes((ushort)(BitConverter.ToUInt16(data, 1) + 1)).CopyTo(data, 1);
				Assert.Throws<NotSupportedException>(() => Asset.Deserialize(1, data));
			}
		}
	}
}
