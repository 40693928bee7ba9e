using System;
using System.Collections.Generic;
using CraftStudio.Tests.Common;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioRuntime.InGame;
using Microsoft.Xna.Framework;
using NLua;
using Xunit;
using Components = CraftStudioRuntime.InGame.Components;
using PhysicsData = CraftStudioCommon.ProjectData.Components.Physics;

namespace CraftStudio.Tests.Runtime
{
	/// <summary>
	/// Bodies built by the scene's Physics components, moved by scripts through the Lua API, one
	/// physics step per frame. Tests near the sample's map stand on it; the others stand at X = 100,
	/// away from it.
	/// </summary>
	[Collection("Runtime")]
	public class PhysicsTests
	{
		// Digs a hole in the floor under "Sinker" after a second.
		const string DiggerScript = @"
function Behavior:Awake()
    self.frame = 0
end

function Behavior:Update()
    self.frame = self.frame + 1
    if self.frame == 60 then
        local map = CS.FindAsset( ""Maps/Level"", ""Map"" )
        for x = 19, 21 do
            for z = -1, 1 do
                map:SetBlockAt( x, -1, z, Map.EmptyBlockID, Map.BlockOrientation.North )
            end
        end
    end
end
";

		[Fact]
		public void DynamicBodiesFallAndRestOnStaticBoxesAndMapBlocks()
		{
			string strFolder = RuntimeGame.WriteSample(_sample =>
			{
				AddBody(_sample, "Ground", new Vector3(100, 0, 0), PhysicsData.RigidBodyType.Static).BoxSize = new Vector3(4, 1, 4);
				AddBody(_sample, "Crate", new Vector3(100, 3, 0), PhysicsData.RigidBodyType.Dynamic);

				// The map's floor tops at Y = 0 from X = -24 to 25 (block chunks -1 to 1 along X),
				// with stone cubes two blocks high over X -5 to -3, Z -4 to -3.
				AddBody(_sample, "MapCollider", Vector3.Zero, PhysicsData.RigidBodyType.Static, PhysicsData.PhysicsColliderType.Map, DiggerScript).MapId = _sample.Map.Id;
				AddBody(_sample, "OnStone", new Vector3(-4, 4, -3.5f), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "OnLastChunk", new Vector3(17.5f, 3, 0.5f), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "PastFloorEnd", new Vector3(30.5f, 3, 0.5f), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "Sinker", new Vector3(20.5f, 3, 0.5f), PhysicsData.RigidBodyType.Dynamic);
			});

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				game.RunFrames(120);

				AssertRestsAt(game, "Crate", new Vector3(100, 1, 0));
				AssertRestsAt(game, "OnStone", new Vector3(-4, 2.5f, -3.5f));
				// Each chunk's mesh holds that chunk's blocks only: the last chunk has floor up to
				// X = 25 and none past it.
				AssertRestsAt(game, "OnLastChunk", new Vector3(17.5f, 0.5f, 0.5f));
				Assert.True(game.Find("PastFloorEnd").Transform.GetGlobalPosition().Y < -5);
				// An edited chunk is rebuilt: the box falls through the hole dug under it.
				Assert.True(game.Find("Sinker").Transform.GetGlobalPosition().Y < -1);
			}
		}

		// The ball's Y is frozen by its component; the faller is free.
		const string PusherScript = @"
function Behavior:Awake()
    CS.Physics.SetGravity( Vector3:New( 0, -4, 0 ) )
end

function Behavior:Start()
    self.gameObject.physics:ApplyImpulse( Vector3:New( 4, 0, 0 ) )
    self.velocity = self.gameObject.physics:GetLinearVelocity()
    CS.FindGameObject( ""Faller"" ).physics:SetLinearVelocity( Vector3:New( 0, 0, 3 ) )
end
";

		[Fact]
		public void ScriptsPushBodiesAndSetGravityAndFrozenAxesHold()
		{
			string strFolder = RuntimeGame.WriteSample(_sample =>
			{
				PhysicsData ball = AddBody(_sample, "Ball", new Vector3(100, 5, 0), PhysicsData.RigidBodyType.Dynamic, PhysicsData.PhysicsColliderType.Sphere, PusherScript);
				ball.SphereRadius = 0.5f;
				ball.Mass = 2;
				ball.FreezePosition[1] = true;
				AddBody(_sample, "Faller", new Vector3(100, 5, 10), PhysicsData.RigidBodyType.Dynamic, PhysicsData.PhysicsColliderType.Sphere).SphereRadius = 0.5f;
			});

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				// Start runs in the first frame, before its step: 30 more steps make half a second.
				game.RunFrames(31);

				// The impulse of 4 on a mass of 2 gives a speed of 2 along X, at once.
				GameObject ball = game.Find("Ball");
				LuaTable self = ball.GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;
				LuaTable velocity = (LuaTable)self["velocity"];
				Assert.Equal(new Vector3(2, 0, 0), new Vector3(Convert.ToSingle(velocity["x"]), Convert.ToSingle(velocity["y"]), Convert.ToSingle(velocity["z"])));
				Assert.True(Vector3.Distance(new Vector3(101, 5, 0), ball.Transform.GetGlobalPosition()) < 0.05f);

				// The faller keeps the velocity set on Z and falls under the script's gravity.
				Vector3 vFallerVelocity = game.Find("Faller").GetComponent<Components.Physics>().Body.LinearVelocity;
				Assert.True(Vector3.Distance(new Vector3(0, -4 * 31 / 60.0f, 3), vFallerVelocity) < 0.05f, vFallerVelocity.ToString());
			}
		}

		const string LiftScript = @"
function Behavior:Update()
    self.gameObject.physics:OffsetPosition( Vector3:New( 0, 0.05, 0 ) )
end
";

		[Fact]
		public void KinematicBodyFollowsItsTransformAndCarriesWhatRestsOnIt()
		{
			string strFolder = RuntimeGame.WriteSample(_sample =>
			{
				AddBody(_sample, "Lift", new Vector3(100, 0, 0), PhysicsData.RigidBodyType.Kinematic, PhysicsData.PhysicsColliderType.Box, LiftScript).BoxSize = new Vector3(4, 1, 4);
				AddBody(_sample, "Rider", new Vector3(100, 1, 0), PhysicsData.RigidBodyType.Dynamic);
			});

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				game.RunFrames(60);

				GameObject lift = game.Find("Lift");
				Assert.True(Vector3.Distance(new Vector3(100, 3, 0), lift.Transform.GetGlobalPosition()) < 1e-3f);
				Matrix mtxBody = lift.GetComponent<Components.Physics>().Body.InterpolationWorldTransform;
				Assert.True(Vector3.Distance(new Vector3(100, 3, 0), mtxBody.Translation) < 1e-3f);
				Assert.True(Vector3.Distance(new Vector3(100, 4, 0), game.Find("Rider").Transform.GetGlobalPosition()) < 0.1f);
			}
		}

		/// <summary>
		/// A new root object of the sample's scene with a physics component, a unit box by default,
		/// and the script given.
		/// </summary>
		private static PhysicsData AddBody(SampleGame _sample, string _strName, Vector3 _vPosition, PhysicsData.RigidBodyType _bodyType,
			PhysicsData.PhysicsColliderType _colliderType = PhysicsData.PhysicsColliderType.Box, string _strScript = null)
		{
			SceneNode node = new SceneNode(_sample.Scene.NodeTree, _sample.Scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, _strName, true);
			node.Transform.Position = _vPosition;
			_sample.Scene.NodeTree.AddNode(node);
			PhysicsData physics = (PhysicsData)node.AddComponent(GameObjectComponentType.Physics);
			physics.BodyType = _bodyType;
			physics.ColliderType = _colliderType;
			if (_strScript != null)
			{
				Script script = new Script(30, true, false);
				script.Content = _strScript;
				_sample.Assets.Add(new KeyValuePair<string, Asset>("Scripts/" + _strName, script));
				((ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
			}
			return physics;
		}

		private static void AssertRestsAt(RuntimeGame _game, string _strName, Vector3 _vExpected)
		{
			GameObject obj = _game.Find(_strName);
			Vector3 vPosition = obj.Transform.GetGlobalPosition();
			Vector3 vVelocity = obj.GetComponent<Components.Physics>().Body.LinearVelocity;
			Assert.True(Vector3.Distance(_vExpected, vPosition) < 0.05f, _strName + " at " + vPosition);
			Assert.True(vVelocity.Length() < 0.05f, _strName + " moving at " + vVelocity);
		}
	}
}
