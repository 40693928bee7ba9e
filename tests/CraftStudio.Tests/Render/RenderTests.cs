/*
 * Checks the render layer on the shared game thread. One test draws a map, a model and a text
 * under one camera, then reads the back buffer at world points projected through that same camera.
 * The other tests call ray picking, block UV generation, primitive winding and model animation
 * playback directly, without drawing. In the drawing test the Renderer asks a Scene for its
 * renderables, and each one pushes its own world matrix, draws and pops. CreateMap and
 * CreateModelNodeTree build the fixtures the tests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CraftStudio.Render;
using CraftStudio.Render.Model;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Camera = CraftStudio.Render.Camera.Camera;
using ProjectionMode = CraftStudio.Render.Camera.ProjectionMode;
using MapRenderer = CraftStudio.Render.Map.MapRenderer;
using TextRenderer = CraftStudio.Render.Font.TextRenderer;
using ModelRenderer = CraftStudio.Render.Model.ModelRenderer;
using DrawingColor = System.Drawing.Color;
using Texture = CraftStudioCommon.ProjectData.Texture;

namespace CraftStudio.Tests.Render
{
	/// <summary>
	/// The Graphics collection gives every test in it the same GraphicsFixture, and so the same
	/// game and device, and xUnit runs the tests of one collection one at a time.
	/// </summary>
	[Collection("Graphics")]
	public class RenderTests
	{
		private readonly GraphicsFixture mGraphics;

		public RenderTests(GraphicsFixture _graphics)
		{
			mGraphics = _graphics;
		}

		/// <summary>
		/// Draws its parts, each under its own world matrix, as the runtime's components do.
		/// </summary>
		private class Scene : Renderable
		{
			/// <summary>
			/// Each part is drawn under the world matrix paired with it, in the order of this list.
			/// </summary>
			public List<Tuple<Matrix, Renderable>> Parts = new List<Tuple<Matrix, Renderable>>();

			public Scene(Renderer _renderer) : base(_renderer) { }

			/// <summary>
			/// Wraps one part so that its world matrix is pushed only for that part's Draw and
			/// popped right after, leaving the matrix stack as it was for the next part.
			/// </summary>
			private class Placed : IRenderable
			{
				public Matrix World;
				public Renderable Part;
				public void Draw()
				{
					Part.Renderer.PushWorldMatrix(World);
					Part.Draw();
					Part.Renderer.PopWorldMatrix();
				}
			}

			/// <summary>
			/// Returns every part whatever the frustum, so culling never hides a part in these
			/// tests; a new wrapper list is made on each call.
			/// </summary>
			public override List<IRenderable> GetRenderablesInFrustum(Matrix _mtxViewProj)
			{
				var lRenderables = new List<IRenderable>();
				foreach (var part in Parts)
					lRenderables.Add(new Placed { World = part.Item1, Part = part.Item2 });
				return lRenderables;
			}

			/// <summary>
			/// Empty because the parts are drawn through the wrappers returned above, not through
			/// the scene itself.
			/// </summary>
			public override void Draw() { }

			/// <summary>
			/// The scene takes no part in picking: it reports no hit, with the distance left at
			/// float.MaxValue.
			/// </summary>
			public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
			{
				_fDistance = float.MaxValue;
				_vNormal = Vector3.Zero;
				return false;
			}
		}

		/// <summary>
		/// Sets every pixel of the rectangle whose top-left corner is (_iX, _iY); coordinates are
		/// passed to SetPixel as ushort.
		/// </summary>
		private static void Fill(Texture _texture, int _iX, int _iY, int _iWidth, int _iHeight, DrawingColor _color)
		{
			for (int y = _iY; y < _iY + _iHeight; y++)
				for (int x = _iX; x < _iX + _iWidth; x++)
					_texture.SetPixel((ushort)x, (ushort)y, _color);
		}

		/// <summary>
		/// Block (16, 16, 16) of chunk 0 is centred on the map's origin; the cube's back face (-Z)
		/// has its own tile so that faces drawn inside out would show.
		/// </summary>
		private static Map CreateMap(out TileSet _tileSet)
		{
			_tileSet = new TileSet(1, true, 16);
			// Red covers x 0 to 15, lime covers x 16 to 31 over two tile rows, and cyan covers x
			// 32 to 47.
			_tileSet.SetTexelRect(new Rectangle(0, 0, 16, 16), DrawingColor.Red);
			_tileSet.SetTexelRect(new Rectangle(16, 0, 16, 32), DrawingColor.Lime);
			_tileSet.SetTexelRect(new Rectangle(32, 0, 16, 16), DrawingColor.Cyan);
			// Quad 1 of block type 0, its -Z face, samples the cyan tile, so a cube drawn inside
			// out would show cyan where red is expected.
			_tileSet.BlockTypes[0].UVQuadOffsets[1] = new Point(32, 0);
			// Block type 1 becomes a slope whose UV quads are laid out from (16, 0), the lime
			// area.
			_tileSet.BlockTypes[1] = new BlockType(BlockShape.Slope, BlockUVUnwrapMode.Collapsed, new Point[0], new BlockUVQuadTransform[0]);
			_tileSet.BlockTypes[1].SetupUVQuads(BlockUVUnwrapMode.Collapsed, new Point(16, 0), 16);

			// With block (16, 16, 16) at the origin, the slope at (18, 16, 16) sits two units
			// along +X; both tests that use the map rely on these positions.
			Map map = new Map(2, false, 1);
			map.SetBlockAt(new IntVector3(16, 16, 16), 0, BlockOrientation.North);
			map.SetBlockAt(new IntVector3(18, 16, 16), 1, BlockOrientation.North);
			return map;
		}

		/// <summary>
		/// Two 16-pixel nodes, B two units right of its parent A; each is one colour, but its back
		/// face (quad 1, -Z) takes the other's, and B's faces have a blue upper left corner.
		/// </summary>
		private static NodeTree<ModelNode> CreateModelNodeTree()
		{
			var tree = new NodeTree<ModelNode>(0);
			// A has ushort.MaxValue as its parent and B names A's id 0, so A is the root of the
			// tree.
			var nodeA = new ModelNode(tree, 0, ushort.MaxValue, "A");
			tree.AddNode(nodeA);
			var nodeB = new ModelNode(tree, 1, 0, "B");
			nodeB.Position = new Vector3(2, 0, 0);
			tree.AddNode(nodeB);

			// A's quads start at (0, 0) in the blue half, with its back face at (48, 0) in the
			// yellow half. B's quads start at (32, 0), which is yellow with a blue 8 by 8 corner,
			// and its back face is at (0, 0), which is blue.
			nodeA.SetupUVQuads(BlockUVUnwrapMode.Collapsed, new Point(0, 0), true);
			nodeA.UVQuadOffsets[1] = new Point(48, 0);
			nodeB.SetupUVQuads(BlockUVUnwrapMode.Collapsed, new Point(32, 0), true);
			nodeB.UVQuadOffsets[1] = new Point(0, 0);
			return tree;
		}

		[Fact]
		public void DrawsMapModelAndTextWhereTheCameraPutsThem()
		{
			mGraphics.Run(_game =>
			{
				GraphicsDevice device = _game.GraphicsDevice;
				// Each texture below is fetched under its own key: 1 for the tile set, 3 for the
				// model and 4 for the font.
				var textures = new TextureCache<ushort>(device);

				TileSet tileSet;
				Map map = CreateMap(out tileSet);

				// 64 by 32: the left half is blue and the right half yellow, except the top-left 8
				// by 8 of the right half, which is blue and is the corner node B's faces show.
				var modelTexture = new Texture(64, 32);
				Fill(modelTexture, 0, 0, 32, 32, DrawingColor.Blue);
				Fill(modelTexture, 32, 0, 32, 32, DrawingColor.Yellow);
				Fill(modelTexture, 32, 0, 8, 8, DrawingColor.Blue);

				var fontTexture = new Texture(16, 16);
				Fill(fontTexture, 0, 0, 16, 16, DrawingColor.Magenta);
				// The font texture is all magenta and holds only 'A', so every drawn texel of the
				// glyph is magenta.
				var lRanges = new List<CraftStudioCommon.ProjectData.Font.CharacterRange> { new CraftStudioCommon.ProjectData.Font.CharacterRange('A', 'A') };

				var renderer = new Renderer(_game, _game.Content);
				var camera = new Camera();
				// The camera stands 10 units out on +Z, and its viewport covers the whole 160 by
				// 120 back buffer; the same viewport maps world points to pixels below.
				camera.Position = new Vector3(0, 0, 10);
				camera.Viewport = new Viewport(0, 0, GraphicsFixture.Width, GraphicsFixture.Height);
				renderer.Cameras.Add(camera);

				var mapRenderer = new MapRenderer(renderer, map);
				mapRenderer.TileSet = tileSet;
				mapRenderer.TileSetTexture = textures.GetTexture(1, tileSet.Texture.RawData);
				mapRenderer.WarmUp(map.Chunks);
				var modelRenderer = new ModelRenderer(renderer, CreateModelNodeTree(), textures.GetTexture(3, modelTexture.RawData));
				var textRenderer = new TextRenderer(renderer, "A", textures.GetTexture(4, fontTexture.RawData), 16, 16, lRanges);

				var scene = new Scene(renderer);
				// The map at X -3 puts the cube at (-3, 0, 0) and the slope at (-1, 0, 0); the
				// model at +1 puts A at X 1 and B at X 3; the glyph is centred at (0, 2.5, 0).
				scene.Parts.Add(Tuple.Create(Matrix.CreateTranslation(-3, 0, 0), (Renderable)mapRenderer));
				scene.Parts.Add(Tuple.Create(Matrix.CreateTranslation(1, 0, 0), (Renderable)modelRenderer));
				scene.Parts.Add(Tuple.Create(Matrix.CreateTranslation(0, 2.5f, 0), (Renderable)textRenderer));
				renderer.Renderable = scene;

				// World points on the faces turned to the camera, with the colour expected there.
				var expected = new List<Tuple<Vector3, Color, string>>
				{
					Tuple.Create(new Vector3(-3, 0, 0.5f), Color.Red, "cube block"),
					Tuple.Create(new Vector3(-1, 0.1f, -0.1f), Color.Lime, "slope block"),
					Tuple.Create(new Vector3(1, 0, 0.5f), Color.Blue, "model node A"),
					Tuple.Create(new Vector3(3.25f, -0.25f, 0.5f), Color.Yellow, "model node B"),
					Tuple.Create(new Vector3(2.75f, 0.25f, 0.5f), Color.Blue, "model node B, upper left corner"),
					Tuple.Create(new Vector3(-0.25f, 2.75f, 0), Color.Magenta, "glyph, upper left"),
					Tuple.Create(new Vector3(0.25f, 2.25f, 0), Color.Magenta, "glyph, lower right"),
					Tuple.Create(new Vector3(0, -2.5f, 0), Color.Black, "empty space")
				};

				// Over the black background, opacity o draws o of each colour.
				foreach (float fOpacity in new[] { 1f, 0.5f })
				foreach (ProjectionMode mode in new[] { ProjectionMode.Perspective, ProjectionMode.Orthographic })
				{
					// All four passes reuse the same scene; clearing to black before each draw
					// makes the blended result depend only on opacity.
					camera.ProjectionMode = mode;
					mapRenderer.Opacity = modelRenderer.Opacity = textRenderer.Opacity = fOpacity;
					device.Clear(Color.Black);
					renderer.Update(0.016f);
					renderer.Draw();

					// Back buffer pixels come row by row, so pixel (x, y) sits at y * Width + x.
					var aPixels = new Color[GraphicsFixture.Width * GraphicsFixture.Height];
					device.GetBackBufferData(aPixels);

					foreach (var point in expected)
					{
						// The world matrix is identity because the expected points already include
						// the part offsets; X and Y are truncated to whole pixels.
						Vector3 vScreen = camera.Viewport.Project(point.Item1, camera.ProjectionMatrix, camera.ViewMatrix, Matrix.Identity);
						Color actual = aPixels[(int)vScreen.Y * GraphicsFixture.Width + (int)vScreen.X];
						// At opacity 0.5 over black, red (255, 0, 0) is expected as about (128, 0,
						// 0).
						Color wanted = new Color(point.Item2.ToVector3() * fOpacity);
						// Each channel may differ by up to 7 to allow for blending and filtering
						// round-off; alpha is not compared.
						Assert.True(Math.Abs(actual.R - wanted.R) < 8 && Math.Abs(actual.G - wanted.G) < 8 && Math.Abs(actual.B - wanted.B) < 8,
							string.Format("{0} {1} at {2}, opacity {3}: expected {4}, found {5}", mode, point.Item3, vScreen, fOpacity, wanted, actual));
					}
				}
			});
		}

		[Fact]
		public void RayHitsMapBlockFaceAndFindsTheAdjacentBlock()
		{
			TileSet tileSet;
			Map map = CreateMap(out tileSet);
			// Built with a null renderer and called off the game thread; with no world matrix,
			// block (16, 16, 16) is centred on the origin.
			var mapRenderer = new MapRenderer(null, map);
			mapRenderer.TileSet = tileSet;

			IntVector3 vHit, vAdjacent;
			float fDistance;
			Vector3 vNormal;

			// From the front: the cube's +Z face, 9.5 units away.
			Assert.True(mapRenderer.RayIntersects(new Ray(new Vector3(0, 0, 10), -Vector3.UnitZ), out vHit, out vAdjacent, out fDistance, out vNormal));
			// The hit is the block whose face was struck, and the adjacent block is one step from
			// it along the face normal.
			Assert.Equal(new IntVector3(16, 16, 16), vHit);
			Assert.Equal(new IntVector3(16, 16, 17), vAdjacent);
			Assert.Equal(Vector3.UnitZ, vNormal);
			// From Z = 10 to the face at Z = 0.5, half a unit in front of the block centre, the
			// distance is 9.5.
			Assert.Equal(9.5f, fDistance, 3);

			// From above the slope: its sloped face, with the block above as neighbour.
			Assert.True(mapRenderer.RayIntersects(new Ray(new Vector3(2, 5, 0), -Vector3.UnitY), out vHit, out vAdjacent, out fDistance, out vNormal));
			// The slope lies at X = 2 in map space. Straight down from Y = 5, its face is met at Y
			// = 0 where Z = 0, which is 5 units away.
			Assert.Equal(new IntVector3(18, 16, 16), vHit);
			Assert.Equal(new IntVector3(18, 17, 16), vAdjacent);
			// Only the Y of the normal is compared; for the normalised (0, 1, 1) it is about
			// 0.707.
			Assert.Equal(Vector3.Normalize(new Vector3(0, 1, 1)).Y, vNormal.Y, 3);
			Assert.Equal(5f, fDistance, 3);

			// From the left, under the cube: nothing.
			Assert.False(mapRenderer.RayIntersects(new Ray(new Vector3(-5, -2, 0), Vector3.UnitX), out vHit, out vAdjacent, out fDistance, out vNormal));
		}

		[Theory]
		[InlineData(BlockShape.Post, 0)]
		[InlineData(BlockShape.SlopeCorner, 1)]
		public void MirroredFaceSamplesTheSameTileArea(BlockShape _shape, int _iQuad)
		{
			// A face mirrored both ways shows its area upside down and backwards, not another one.
			Func<BlockUVQuadTransform, float[]> area = _transform =>
			{
				// A fresh block type on each call, so both transforms start from the same full
				// unwrap at (64, 64) with 16-pixel tiles.
				var blockType = new BlockType(_shape, BlockUVUnwrapMode.Full, new Point[0], new BlockUVQuadTransform[0]);
				blockType.SetupUVQuads(BlockUVUnwrapMode.Full, new Point(64, 64), 16);
				blockType.UVQuadTransforms[_iQuad] = _transform;
				// UVs come back normalised to the 256 by 256 size, so multiplying by 256 below
				// turns them back into pixels.
				var primitive = CraftStudio.Render.Map.BlockGeometryGenerator.GetGeometryForBlockType(blockType, 16, new Vector2(256, 256));
				var uvs = new List<Vector2>();
				// Quad _iQuad owns vertices 4 * _iQuad to 4 * _iQuad + 3; their UV bounding box is
				// returned as min X, max X, min Y, max Y.
				for (int i = 0; i < 4; i++)
					uvs.Add(primitive.Vertices[_iQuad * 4 + i].TextureCoordinate * 256);
				return new[] { uvs.Min(uv => uv.X), uvs.Max(uv => uv.X), uvs.Min(uv => uv.Y), uvs.Max(uv => uv.Y) };
			};

			float[] plain = area(BlockUVQuadTransform.None);
			float[] mirrored = area(BlockUVQuadTransform.MirrorHorizontal | BlockUVQuadTransform.MirrorVertical);
			// Mirroring changes which corner gets which UV, but the bounding box must stay equal
			// to two decimals.
			for (int i = 0; i < 4; i++)
				Assert.Equal(plain[i], mirrored[i], 2);
		}

		[Fact]
		public void CylinderAndDiscTrianglesAllFaceTheSameWayAsQuads()
		{
			// Primitive's quads wind clockwise as seen from outside: their normal by the right-hand
			// rule points in, so counter-clockwise culling keeps the side facing the camera.
			Action<CraftStudio.Render.Primitives.Primitive, Func<Vector3, Vector3>> check = (_primitive, _outward) =>
			{
				// Walks the index list three at a time. For triangle a, b, c, (b - a) x (c - a) is
				// its right-hand normal, and a negative dot with the outward direction at the
				// centroid means clockwise as seen from outside.
				for (int i = 0; i < _primitive.Indices.Length; i += 3)
				{
					Vector3 a = _primitive.Vertices[_primitive.Indices[i]].Position;
					Vector3 b = _primitive.Vertices[_primitive.Indices[i + 1]].Position;
					Vector3 c = _primitive.Vertices[_primitive.Indices[i + 2]].Position;
					Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), _outward((a + b + c) / 3)) < 0, "triangle " + i / 3);
				}
			};

			// Cylinder sides face away from the Y axis, so the outward direction is the centroid's
			// X and Z; every disc triangle is checked against +Y.
			check(new CraftStudio.Render.Primitives.Cylinder(0.5f, 1f, 8), _center => new Vector3(_center.X, 0, _center.Z));
			check(new CraftStudio.Render.Primitives.Disc(1f, 0.5f, 8), _center => Vector3.UnitY);
		}

		/// <summary>
		/// Node B moves by 0 at frame 5 and by (4, 0, 0) at frame 15 of a 20-frame animation.
		/// </summary>
		private static ModelAnimationPlayback CreatePlayback(out NodeTree<ModelNode> _restPose, out NodeTree<ModelNode> _target)
		{
			var animation = new ModelAnimation(5);
			// Key frames and Duration here count frames, while the playback's Time and Duration
			// count FrameDuration per frame, so 20 frames is 20 * FrameDuration.
			animation.Duration = 20;
			var nodeAnimation = new ModelNodeAnimation();
			nodeAnimation.SetPositionKeyFrame(5, Vector3.Zero);
			nodeAnimation.SetPositionKeyFrame(15, new Vector3(4, 0, 0));
			// Linear on both keys makes the motion between them a straight ramp, both from key 5
			// to key 15 and across the wrap from key 15 back to key 5.
			nodeAnimation.PositionKeyFrames[5].InterpolationMode = InterpolationMode.Linear;
			nodeAnimation.PositionKeyFrames[15].InterpolationMode = InterpolationMode.Linear;
			// The animation finds its node by name, so B is node 1 of the trees below.
			animation.NodeAnimationByNodeNames["B"] = nodeAnimation;

			_restPose = CreateModelNodeTree();
			// SetupNodeTree writes the animated pose into the target, computing it from the rest
			// pose.
			_target = _restPose.Clone();
			return new ModelAnimationPlayback(animation);
		}

		[Fact]
		public void AnimationAtHalfItsDurationMovesNodeHalfwayBetweenKeyFrames()
		{
			NodeTree<ModelNode> restPose, target;
			ModelAnimationPlayback playback = CreatePlayback(out restPose, out target);

			// Played in frame-sized steps, as the runtime does each update.
			for (int i = 0; i < 10; i++)
				playback.SetTime(playback.Time + ModelAnimation.FrameDuration, false);
			// Ten steps of one frame each reach frame 10 of 20.
			Assert.Equal(playback.Duration / 2, playback.Time, 4);
			playback.SetupNodeTree(target, restPose);

			// Frame 10 is halfway from key 5 to key 15, an offset of 2; added to B's rest X of 2,
			// that gives 4.
			Assert.Equal(4f, target.NodesById[1].Position.X, 3);
			// A has no node animation, so it keeps its rest position.
			Assert.Equal(Vector3.Zero, target.NodesById[0].Position);
		}

		[Fact]
		public void AnimationPastItsLastKeyFrameWrapsOrHoldsAndStopsUnlessLooping()
		{
			NodeTree<ModelNode> restPose, target;
			ModelAnimationPlayback playback = CreatePlayback(out restPose, out target);

			// Frame 18 lies between the last key (15) and the first (5) of the next loop.
			playback.SetTime(18 * ModelAnimation.FrameDuration, false);
			playback.SetupNodeTree(target, restPose);
			// From key 15 at frame 15 to key 5 at frame 25 of the next loop is 10 frames. Frame 18
			// is 0.3 of the way from 4 back to 0, so the offset is 4 * 0.7 = 2.8, and with the
			// rest X of 2 that gives 4.8.
			Assert.Equal(2f + 4f * 0.7f, target.NodesById[1].Position.X, 3);

			playback.Animation.HoldLastKeyframe = true;
			// No SetTime happens in between, so the flag is read when the tree is set up; holding
			// keeps key 15's offset of 4, so X is 6.
			playback.SetupNodeTree(target, restPose);
			Assert.Equal(2f + 4f, target.NodesById[1].Position.X, 3);

			// Moving on past the end wraps while looping, and stops at the end otherwise.
			playback.SetTime(playback.Duration + 3 * ModelAnimation.FrameDuration, false);
			// Looping is on by default here: Duration plus 3 frames wraps to 3 frames, and
			// playback goes on.
			Assert.Equal(3 * ModelAnimation.FrameDuration, playback.Time, 4);
			Assert.True(playback.IsAnimationPlaying);
			playback.Loop = false;
			playback.SetTime(playback.Duration + 3 * ModelAnimation.FrameDuration, false);
			// Without looping, the time is clamped to Duration and playback stops.
			Assert.Equal(playback.Duration, playback.Time, 4);
			Assert.False(playback.IsAnimationPlaying);
		}
	}
}
