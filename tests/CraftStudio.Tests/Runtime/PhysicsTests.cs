using System;
using System.Collections.Generic;
using CraftStudio.Tests.Common;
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
	/// Bodies built by the scene's Physics components, moved by scripts through the Lua API. The
	/// first frame loads the scene; then each GameInstance.Update takes one physics step (a frame
	/// of the game may run several updates, as many as the clock asks). Bodies near the sample's
	/// map stand on it; the others stand at X = 100, away from it.
	/// </summary>
	[Collection("Runtime")]
	public class PhysicsTests
	{
		// Turns the map collider kinematic and back to static, then digs a hole in the floor under
		// "Sinker" after a second.
		const string DiggerScript = @"
function Behavior:Awake()
    self.frame = 0
    self.gameObject.physics:SetBodyType( Physics.BodyType.Kinematic )
    self.gameObject.physics:SetBodyType( Physics.BodyType.Static )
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

		// Given to a static box: it keeps no mass and does not fall.
		const string MassScript = @"
function Behavior:Awake()
    self.gameObject.physics:SetMass( 5 )
end
";

		[Fact]
		public void DynamicBodiesFallAndRestOnStaticBoxesAndMapBlocks()
		{
			string strFolder = RuntimeGame.WriteSample(_sample =>
			{
				AddBody(_sample, "Ground", new Vector3(100, 0, 0), PhysicsData.RigidBodyType.Static, PhysicsData.PhysicsColliderType.Box, MassScript).BoxSize = new Vector3(4, 1, 4);
				AddBody(_sample, "Crate", new Vector3(100, 3, 0), PhysicsData.RigidBodyType.Dynamic);

				// Blocks are centred on whole coordinates: the map's floor tops at Y = -0.5 from
				// X = -24.5 to 24.5 (block chunks -1 to 1 along X), with stone cubes two blocks high
				// over X -5.5 to -3.5, Z -4.5 to -3.5.
				AddBody(_sample, "MapCollider", Vector3.Zero, PhysicsData.RigidBodyType.Static, PhysicsData.PhysicsColliderType.Map, DiggerScript).MapId = _sample.Map.Id;
				AddBody(_sample, "OnStone", new Vector3(-4.5f, 4, -4), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "OnLastChunk", new Vector3(17, 3, 0), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "PastFloorEnd", new Vector3(30, 3, 0), PhysicsData.RigidBodyType.Dynamic);
				AddBody(_sample, "Sinker", new Vector3(20, 3, 0), PhysicsData.RigidBodyType.Dynamic);
			});

			using (RuntimeGame game = new RuntimeGame(strFolder))
			{
				game.RunFrames(1);
				Step(game, 120);

				AssertRestsAt(game, "Crate", new Vector3(100, 1, 0));
				AssertRestsAt(game, "OnStone", new Vector3(-4.5f, 2, -4));
				// Each chunk's mesh holds that chunk's blocks only: the last chunk has floor up to
				// X = 24.5 and none past it.
				AssertRestsAt(game, "OnLastChunk", new Vector3(17, 0, 0));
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
				game.RunFrames(1);
				GameObject ball = game.Find("Ball");
				Components.Physics faller = game.Find("Faller").GetComponent<Components.Physics>();
				Vector3 vBallStart = ball.Transform.GetGlobalPosition();
				Vector3 vFallerStartVelocity = faller.Body.LinearVelocity;
				Step(game, 30);

				// The impulse of 4 on a mass of 2 gives a speed of 2 along X, at once; the ball
				// keeps its height.
				LuaTable self = ball.GetComponents(typeof(Components.ScriptedBehavior))[0].LuaSelf;
				LuaTable velocity = (LuaTable)self["velocity"];
				Assert.Equal(new Vector3(2, 0, 0), new Vector3(Convert.ToSingle(velocity["x"]), Convert.ToSingle(velocity["y"]), Convert.ToSingle(velocity["z"])));
				Assert.Equal(5, vBallStart.Y);
				AssertNear(vBallStart + new Vector3(1, 0, 0), ball.Transform.GetGlobalPosition(), 1e-3f);

				// The faller keeps the velocity set on Z and falls under the script's gravity.
				Vector3 vFallerVelocity = faller.Body.LinearVelocity;
				Assert.Equal(3, vFallerStartVelocity.Z);
				AssertNear(vFallerStartVelocity + new Vector3(0, -2, 0), vFallerVelocity, 1e-3f);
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
				game.RunFrames(1);
				GameObject lift = game.Find("Lift");
				Vector3 vLiftStart = lift.Transform.GetGlobalPosition();
				Step(game, 60);

				// The script raised the lift by 3; its body went along, and so did the box on it.
				Vector3 vLift = lift.Transform.GetGlobalPosition();
				AssertNear(vLiftStart + new Vector3(0, 3, 0), vLift, 1e-3f);
				Matrix mtxBody = lift.GetComponent<Components.Physics>().Body.InterpolationWorldTransform;
				AssertNear(vLift, mtxBody.Translation, 1e-3f);
				AssertNear(vLift + new Vector3(0, 1, 0), game.Find("Rider").Transform.GetGlobalPosition(), 0.1f);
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
				Script script = new Script((ushort)(30 + _sample.Assets.Count), true, false);
				script.Content = _strScript;
				_sample.Assets.Add(new KeyValuePair<string, Asset>("Scripts/" + _strName, script));
				((ScriptedBehavior)node.AddComponent(GameObjectComponentType.ScriptedBehavior)).ScriptId = script.Id;
			}
			return physics;
		}

		private static void Step(RuntimeGame _game, int _iCount)
		{
			_game.Run(() =>
			{
				for (int i = 0; i < _iCount; i++)
					_game.Instance.Update(1.0f / 60.0f);
			});
		}

		private static void AssertNear(Vector3 _vExpected, Vector3 _vActual, float _fTolerance)
		{
			Assert.True(Vector3.Distance(_vExpected, _vActual) < _fTolerance, "Expected " + _vExpected + ", got " + _vActual);
		}

		private static void AssertRestsAt(RuntimeGame _game, string _strName, Vector3 _vExpected)
		{
			GameObject obj = _game.Find(_strName);
			AssertNear(_vExpected, obj.Transform.GetGlobalPosition(), 0.05f);
			AssertNear(Vector3.Zero, obj.GetComponent<Components.Physics>().Body.LinearVelocity, 0.05f);
		}
	}
}
