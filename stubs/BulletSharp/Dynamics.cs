// Stand-in for BulletSharp's dynamics world, rigid body and hinge (BulletSharp is not served); the
// simulation is handed on to Jitter2. A body keeps its own state while it is out of a world and
// gets a Jitter2 body when it is added to one.
using System;
using System.Collections.Generic;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.Dynamics.Constraints;
using Jitter2.LinearMath;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using JRigidBody = Jitter2.Dynamics.RigidBody;

namespace BulletSharp
{
	public class DiscreteDynamicsWorld
	{
		internal readonly Jitter2.World JWorld = new Jitter2.World();

		/// <summary>
		/// Jitter2 needs no dispatcher, broadphase bounds or solver: these are not used.
		/// </summary>
		public DiscreteDynamicsWorld(CollisionDispatcher dispatcher, BroadphaseInterface pairCache, object constraintSolver, CollisionConfiguration collisionConfiguration)
		{
			// Bullet's default gravity
			JWorld.Gravity = new JVector(0.0f, -10.0f, 0.0f);
		}

		public Vector3 Gravity
		{
			get { return Vector3.FromJitter(JWorld.Gravity); }
			set { JWorld.Gravity = value.ToJitter(); }
		}

		public void AddRigidBody(RigidBody body)
		{
			body.AddToWorld(this);
		}

		public void RemoveRigidBody(RigidBody body)
		{
			body.RemoveFromWorld();
		}

		public void AddConstraint(HingeConstraint constraint)
		{
			constraint.AddToWorld(this);
		}

		/// <summary>
		/// Advances the world by timeStep in one step, and returns the number of steps taken. As in
		/// Bullet, each kinematic body takes its motion state's transform: it moves there during the
		/// step, with the velocity that takes it there, so that it pushes what it meets.
		/// </summary>
		public int StepSimulation(float timeStep)
		{
			if (timeStep <= 0.0f)
				return 0;

			List<RigidBody> kinematicBodies = new List<RigidBody>();
			foreach (JRigidBody jitterBody in JWorld.RigidBodies)
			{
				if (jitterBody.MotionType == MotionType.Kinematic && jitterBody.Tag is RigidBody body)
					kinematicBodies.Add(body);
			}
			foreach (RigidBody body in kinematicBodies)
			{
				body.StartKinematic(timeStep);
			}
			JWorld.Step(timeStep, false);

			foreach (RigidBody body in kinematicBodies)
			{
				body.StopKinematic();
			}
			return 1;
		}
	}

	public class RigidBodyConstructionInfo
	{
		internal readonly float Mass;
		internal readonly DefaultMotionState MotionState;
		internal readonly CollisionShape CollisionShape;
		internal readonly Vector3 LocalInertia;

		public RigidBodyConstructionInfo(float mass, DefaultMotionState motionState, CollisionShape collisionShape, Vector3 localInertia)
		{
			Mass = mass;
			MotionState = motionState;
			CollisionShape = collisionShape;
			LocalInertia = localInertia;
		}
	}

	public class RigidBody
	{
		private DiscreteDynamicsWorld mWorld;
		/// <summary>
		/// Null while the body is out of a world.
		/// </summary>
		internal JRigidBody JitterBody { get; private set; }
		/// <summary>
		/// The Jitter2 shapes made for each shape this body is built of (each child of a compound).
		/// </summary>
		private readonly Dictionary<CollisionShape, List<RigidBodyShape>> mShapeParts = new Dictionary<CollisionShape, List<RigidBodyShape>>();

		private float mfMass;
		private Vector3 mInertia;
		private CollisionFlags mFlags;
		private ActivationState mActivationState = ActivationState.ActiveTag;
		private Vector3 mLinearFactor = new Vector3(1.0f, 1.0f, 1.0f);
		private Vector3 mAngularFactor = new Vector3(1.0f, 1.0f, 1.0f);
		private float mfFriction = 0.5f;

		// Kept while out of a world
		private JVector mPosition;
		private JQuaternion mOrientation;
		private JVector mLinearVelocity;
		private JVector mAngularVelocity;

		public RigidBody(RigidBodyConstructionInfo constructionInfo)
		{
			CollisionShape = constructionInfo.CollisionShape;
			MotionState = constructionInfo.MotionState;
			mPosition = MotionState.WorldTransform.Origin;
			mOrientation = MotionState.WorldTransform.Rotation;
			SetMassProps(constructionInfo.Mass, constructionInfo.LocalInertia);
		}

		public CollisionShape CollisionShape { get; private set; }

		public DefaultMotionState MotionState { get; private set; }

		public CollisionFlags CollisionFlags
		{
			get { return mFlags; }
			set
			{
				mFlags = value;
				UpdateMotion();
			}
		}

		public ActivationState ActivationState
		{
			get { return mActivationState; }
			set
			{
				mActivationState = value;
				UpdateMotion();
			}
		}

		/// <summary>
		/// A factor of 0 locks motion along that world axis; Jitter2 can only lock or free an axis,
		/// so any other factor frees it.
		/// </summary>
		public Vector3 LinearFactor
		{
			get { return mLinearFactor; }
			set
			{
				mLinearFactor = value;
				UpdateMotion();
			}
		}

		public Vector3 AngularFactor
		{
			get { return mAngularFactor; }
			set
			{
				mAngularFactor = value;
				UpdateMotion();
			}
		}

		public float Friction
		{
			get { return mfFriction; }
			set
			{
				mfFriction = value;
				if (JitterBody != null)
					JitterBody.Friction = value;
			}
		}

		/// <summary>
		/// Jitter2 has no anisotropic friction: the value is kept, but contacts use Friction alone.
		/// </summary>
		public Vector3 AnisotropicFriction { get; set; } = new Vector3(1.0f, 1.0f, 1.0f);

		/// <summary>
		/// Setting it moves the body there at once, but a kinematic body in a world: as in Bullet,
		/// the next step moves it to its motion state's transform whatever this is set to.
		/// </summary>
		public Matrix WorldTransform
		{
			get { return InterpolationWorldTransform; }
			set
			{
				if (JitterBody == null)
				{
					mPosition = value.Origin;
					mOrientation = value.Rotation;
				}
				else if (JitterBody.MotionType != MotionType.Kinematic)
				{
					JitterBody.Position = value.Origin;
					JitterBody.Orientation = value.Rotation;
				}
			}
		}

		/// <summary>
		/// The body's transform as of the last step.
		/// </summary>
		public Matrix InterpolationWorldTransform
		{
			get
			{
				if (JitterBody == null)
					return Matrix.FromJitter(mPosition, mOrientation);
				return Matrix.FromJitter(JitterBody.Position, JitterBody.Orientation);
			}
		}

		public Vector3 LinearVelocity
		{
			get { return Vector3.FromJitter(JitterBody != null ? JitterBody.Velocity : mLinearVelocity); }
			set
			{
				if (JitterBody == null)
					mLinearVelocity = value.ToJitter();
				else if (JitterBody.MotionType != MotionType.Static)
					JitterBody.Velocity = value.ToJitter();
			}
		}

		public Vector3 AngularVelocity
		{
			get { return Vector3.FromJitter(JitterBody != null ? JitterBody.AngularVelocity : mAngularVelocity); }
			set
			{
				if (JitterBody == null)
					mAngularVelocity = value.ToJitter();
				else if (JitterBody.MotionType != MotionType.Static)
					JitterBody.AngularVelocity = value.ToJitter();
			}
		}

		/// <summary>
		/// As in Bullet, a mass of 0 makes the body static.
		/// </summary>
		public void SetMassProps(float mass, Vector3 inertia)
		{
			mfMass = mass;
			mInertia = inertia;
			if (mass == 0.0f)
				mFlags |= CollisionFlags.StaticObject;
			else
				mFlags &= ~CollisionFlags.StaticObject;
			UpdateMotion();
		}

		/// <summary>
		/// Wakes a sleeping dynamic body.
		/// </summary>
		public void Activate()
		{
			if (JitterBody != null && JitterBody.MotionType == MotionType.Dynamic)
				JitterBody.SetActivationState(true);
		}

		// Forces and torques act during the next step; impulses change the velocities at once. An
		// offset is from the body's centre, along the world axes.

		public void ApplyForce(Vector3 force, Vector3 relPos)
		{
			if (JitterBody != null)
				JitterBody.AddForce(force.ToJitter(), JitterBody.Position + relPos.ToJitter());
		}

		public void ApplyCentralForce(Vector3 force)
		{
			if (JitterBody != null)
				JitterBody.AddForce(force.ToJitter());
		}

		public void ApplyImpulse(Vector3 impulse, Vector3 relPos)
		{
			if (JitterBody != null)
				JitterBody.ApplyImpulse(impulse.ToJitter(), JitterBody.Position + relPos.ToJitter());
		}

		public void ApplyCentralImpulse(Vector3 impulse)
		{
			if (JitterBody != null)
				JitterBody.ApplyImpulse(impulse.ToJitter());
		}

		public void ApplyTorque(Vector3 torque)
		{
			if (JitterBody != null && JitterBody.MotionType == MotionType.Dynamic)
				JitterBody.Torque += torque.ToJitter();
		}

		public void ApplyTorqueImpulse(Vector3 torque)
		{
			if (JitterBody != null && JitterBody.MotionType == MotionType.Dynamic)
			{
				// The inverse inertia is in the body's frame.
				JVector vLocal = JVector.ConjugatedTransform(torque.ToJitter(), JitterBody.Orientation);
				vLocal = JVector.Transform(vLocal, JitterBody.InverseInertia);
				JitterBody.AngularVelocity += JVector.Transform(vLocal, JitterBody.Orientation);
			}
		}

		internal void AddToWorld(DiscreteDynamicsWorld _world)
		{
			mWorld = _world;
			JitterBody = _world.JWorld.CreateRigidBody();
			JitterBody.Tag = this;

			// The body is placed before its shapes are added, since Jitter2 updates every shape
			// when a body moves or changes type.
			JitterBody.Position = mPosition;
			JitterBody.Orientation = mOrientation;
			JitterBody.Friction = mfFriction;
			// Bullet's bodies have no damping by default.
			JitterBody.Damping = (0.0f, 0.0f);
			UpdateMotion();

			if (CollisionShape is CompoundShape compound)
				compound.Attach(this);
			else
				AddShapePart(CollisionShape, XnaMatrix.Identity);

			if (JitterBody.MotionType != MotionType.Static)
			{
				JitterBody.Velocity = mLinearVelocity;
				JitterBody.AngularVelocity = mAngularVelocity;
			}
		}

		internal void RemoveFromWorld()
		{
			if (JitterBody == null)
				return;

			mPosition = JitterBody.Position;
			mOrientation = JitterBody.Orientation;
			mLinearVelocity = JitterBody.Velocity;
			mAngularVelocity = JitterBody.AngularVelocity;

			if (CollisionShape is CompoundShape compound)
				compound.Detach(this);
			mShapeParts.Clear();
			mWorld.JWorld.Remove(JitterBody);
			JitterBody = null;
			mWorld = null;
		}

		internal void AddShapePart(CollisionShape _shape, XnaMatrix _transform)
		{
			List<RigidBodyShape> shapes = new List<RigidBodyShape>();
			_shape.CreateShapes(_transform, shapes);
			// The mass and inertia are this body's own, not those of the Jitter2 shapes.
			JitterBody.AddShapes(shapes, MassInertiaUpdateMode.Preserve);

			if (!mShapeParts.TryGetValue(_shape, out List<RigidBodyShape> part))
			{
				part = new List<RigidBodyShape>();
				mShapeParts[_shape] = part;
			}
			part.AddRange(shapes);
		}

		internal void RemoveShapePart(CollisionShape _shape)
		{
			if (mShapeParts.TryGetValue(_shape, out List<RigidBodyShape> part))
			{
				JitterBody.RemoveShapes(part, MassInertiaUpdateMode.Preserve);
				mShapeParts.Remove(_shape);
			}
		}

		/// <summary>
		/// Gives a kinematic body the velocity that takes it to its motion state's transform in the
		/// step.
		/// </summary>
		internal void StartKinematic(float _fTimeStep)
		{
			Matrix target = MotionState.WorldTransform;
			float fInverseStep = 1.0f / _fTimeStep;
			JitterBody.Velocity = (target.Origin - JitterBody.Position) * fInverseStep;

			JQuaternion qTurn = target.Rotation * JQuaternion.Conjugate(JitterBody.Orientation);
			if (qTurn.W < 0.0f)
				qTurn = JQuaternion.Multiply(qTurn, -1.0f);
			JQuaternion.ToAxisAngle(qTurn, out JVector vAxis, out float fAngle);
			JitterBody.AngularVelocity = fAngle > 0.0f ? vAxis * (fAngle * fInverseStep) : JVector.Zero;
		}

		internal void StopKinematic()
		{
			if (JitterBody == null)
				return;

			JitterBody.Position = MotionState.WorldTransform.Origin;
			JitterBody.Orientation = MotionState.WorldTransform.Rotation;
			JitterBody.Velocity = JVector.Zero;
			JitterBody.AngularVelocity = JVector.Zero;
		}

		/// <summary>
		/// Hands the flags, mass, factors and activation state on to the Jitter2 body.
		/// </summary>
		private void UpdateMotion()
		{
			if (JitterBody == null)
				return;

			MotionType motionType = MotionType.Dynamic;
			if ((mFlags & CollisionFlags.KinematicObject) != 0)
				motionType = MotionType.Kinematic;
			else if ((mFlags & CollisionFlags.StaticObject) != 0)
				motionType = MotionType.Static;
			if (JitterBody.MotionType != motionType)
				JitterBody.MotionType = motionType;

			// As in Bullet, an inertia of 0 about an axis stops all turning about it.
			JSymmetricMatrix inverseInertia = new JSymmetricMatrix(Inverse(mInertia.X), 0.0f, 0.0f, Inverse(mInertia.Y), 0.0f, Inverse(mInertia.Z));
			JitterBody.SetMassInertia(inverseInertia, Inverse(mfMass), true);

			MotionAxes allowedMotion = MotionAxes.None;
			if (mLinearFactor.X != 0.0f) allowedMotion |= MotionAxes.LinearX;
			if (mLinearFactor.Y != 0.0f) allowedMotion |= MotionAxes.LinearY;
			if (mLinearFactor.Z != 0.0f) allowedMotion |= MotionAxes.LinearZ;
			if (mAngularFactor.X != 0.0f) allowedMotion |= MotionAxes.AngularX;
			if (mAngularFactor.Y != 0.0f) allowedMotion |= MotionAxes.AngularY;
			if (mAngularFactor.Z != 0.0f) allowedMotion |= MotionAxes.AngularZ;
			if (JitterBody.AllowedMotion != allowedMotion)
				JitterBody.AllowedMotion = allowedMotion;

			// Bullet puts a body to sleep after two seconds at rest.
			JitterBody.DeactivationTime = mActivationState == ActivationState.DisableDeactivation ? TimeSpan.MaxValue : TimeSpan.FromSeconds(2.0);
		}

		private static float Inverse(float _fValue)
		{
			return _fValue != 0.0f ? 1.0f / _fValue : 0.0f;
		}
	}

	/// <summary>
	/// Pivots and axes are in each body's frame. The bodies turn about the axis of body A, and
	/// their present turn about it counts as none.
	/// </summary>
	public class HingeConstraint
	{
		private readonly RigidBody mBodyA;
		private readonly RigidBody mBodyB;
		private readonly Vector3 mPivotInA;
		private readonly Vector3 mPivotInB;
		private readonly Vector3 mAxisInA;

		public HingeConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Vector3 pivotInA, Vector3 pivotInB, Vector3 axisInA, Vector3 axisInB)
		{
			mBodyA = rigidBodyA;
			mBodyB = rigidBodyB;
			mPivotInA = pivotInA;
			mPivotInB = pivotInB;
			mAxisInA = axisInA;
		}

		internal void AddToWorld(DiscreteDynamicsWorld _world)
		{
			JRigidBody bodyA = mBodyA.JitterBody;
			JRigidBody bodyB = mBodyB.JitterBody;

			BallSocket ballSocket = _world.JWorld.CreateConstraint<BallSocket>(bodyA, bodyB);
			ballSocket.Initialize(bodyA.Position + JVector.Transform(mPivotInA.ToJitter(), bodyA.Orientation));
			ballSocket.Anchor2 = bodyB.Position + JVector.Transform(mPivotInB.ToJitter(), bodyB.Orientation);

			HingeAngle hingeAngle = _world.JWorld.CreateConstraint<HingeAngle>(bodyA, bodyB);
			hingeAngle.Initialize(JVector.Transform(mAxisInA.ToJitter(), bodyA.Orientation), AngularLimit.Full);
		}
	}
}
