// Stand-in for BulletSharp's collision setup and shapes (BulletSharp is not served); the
// simulation is handed on to Jitter2. A shape is a description: each body that uses it gets its
// own Jitter2 shapes, since Jitter2 attaches a shape to one body only.
using System;
using System.Collections.Generic;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;

namespace BulletSharp
{
	[Flags]
	public enum CollisionFlags
	{
		StaticObject = 1,
		KinematicObject = 2,
	}

	public enum ActivationState
	{
		ActiveTag = 1,
		DisableDeactivation = 4,
	}

	// Jitter2 needs no collision configuration, dispatcher or bounded broadphase: these only stand
	// where the callers build a world.
	public abstract class CollisionConfiguration
	{
	}

	public class DefaultCollisionConfiguration : CollisionConfiguration
	{
	}

	public class CollisionDispatcher
	{
		public CollisionDispatcher(CollisionConfiguration collisionConfiguration)
		{
		}
	}

	public abstract class BroadphaseInterface
	{
	}

	public class AxisSweep3 : BroadphaseInterface
	{
		public AxisSweep3(Vector3 worldAabbMin, Vector3 worldAabbMax)
		{
		}
	}

	public abstract class CollisionShape
	{
		/// <summary>
		/// Adds fresh Jitter2 shapes for one body, placed by _transform in the body's frame.
		/// </summary>
		internal abstract void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes);

		/// <summary>
		/// As Bullet does for boxes, capsules and compounds: the inertia of the bounding box.
		/// </summary>
		public virtual void CalculateLocalInertia(float mass, ref Vector3 inertia)
		{
			List<RigidBodyShape> shapes = new List<RigidBodyShape>();
			CreateShapes(XnaMatrix.Identity, shapes);
			if (shapes.Count == 0)
			{
				inertia = Vector3.Zero;
				return;
			}

			JBoundingBox box = new JBoundingBox(JVector.MaxValue, JVector.MinValue);
			foreach (RigidBodyShape shape in shapes)
			{
				shape.CalculateBoundingBox(JQuaternion.Identity, JVector.Zero, out JBoundingBox shapeBox);
				box = JBoundingBox.CreateMerged(box, shapeBox);
			}

			JVector size = box.Max - box.Min;
			float x2 = size.X * size.X, y2 = size.Y * size.Y, z2 = size.Z * size.Z;
			inertia = new Vector3(mass / 12.0f * (y2 + z2), mass / 12.0f * (x2 + z2), mass / 12.0f * (x2 + y2));
		}

		/// <summary>
		/// Wraps a convex shape in the transform, unless that is the identity.
		/// </summary>
		internal static RigidBodyShape Place(RigidBodyShape _shape, XnaMatrix _transform)
		{
			if (_transform == XnaMatrix.Identity)
				return _shape;

			Matrix transform = _transform;
			return new TransformedShape(_shape, transform.Origin, JMatrix.CreateFromQuaternion(transform.Rotation));
		}
	}

	public class BoxShape : CollisionShape
	{
		private readonly Vector3 mHalfExtents;

		public BoxShape(Vector3 boxHalfExtents)
		{
			mHalfExtents = boxHalfExtents;
		}

		internal override void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes)
		{
			_shapes.Add(Place(new Jitter2.Collision.Shapes.BoxShape(mHalfExtents.ToJitter() * 2.0f), _transform));
		}
	}

	public class SphereShape : CollisionShape
	{
		private readonly float mfRadius;

		public SphereShape(float radius)
		{
			mfRadius = radius;
		}

		internal override void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes)
		{
			_shapes.Add(Place(new Jitter2.Collision.Shapes.SphereShape(mfRadius), _transform));
		}

		public override void CalculateLocalInertia(float mass, ref Vector3 inertia)
		{
			float fInertia = 0.4f * mass * mfRadius * mfRadius;
			inertia = new Vector3(fInertia, fInertia, fInertia);
		}
	}

	/// <summary>
	/// Along the Y axis; the height is that of the cylinder between the two half spheres.
	/// </summary>
	public class CapsuleShape : CollisionShape
	{
		private readonly float mfRadius;
		private readonly float mfHeight;

		public CapsuleShape(float radius, float height)
		{
			mfRadius = radius;
			mfHeight = height;
		}

		internal override void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes)
		{
			_shapes.Add(Place(new Jitter2.Collision.Shapes.CapsuleShape(mfRadius, mfHeight), _transform));
		}
	}

	public class CompoundShape : CollisionShape
	{
		private readonly List<KeyValuePair<XnaMatrix, CollisionShape>> mChildren = new List<KeyValuePair<XnaMatrix, CollisionShape>>();

		/// <summary>
		/// Bodies in a world that use this shape, which follow changes of its children.
		/// </summary>
		private readonly List<RigidBody> mBodies = new List<RigidBody>();

		public void AddChildShape(Matrix localTransform, CollisionShape shape)
		{
			mChildren.Add(new KeyValuePair<XnaMatrix, CollisionShape>(localTransform, shape));
			foreach (RigidBody body in mBodies)
			{
				body.AddShapePart(shape, localTransform);
			}
		}

		/// <summary>
		/// Removes every child that is this shape.
		/// </summary>
		public void RemoveChildShape(CollisionShape shape)
		{
			mChildren.RemoveAll(child => child.Value == shape);
			foreach (RigidBody body in mBodies)
			{
				body.RemoveShapePart(shape);
			}
		}

		internal void Attach(RigidBody _body)
		{
			mBodies.Add(_body);
			foreach (KeyValuePair<XnaMatrix, CollisionShape> child in mChildren)
			{
				_body.AddShapePart(child.Value, child.Key);
			}
		}

		internal void Detach(RigidBody _body)
		{
			mBodies.Remove(_body);
		}

		internal override void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes)
		{
			foreach (KeyValuePair<XnaMatrix, CollisionShape> child in mChildren)
			{
				child.Value.CreateShapes(child.Key * _transform, _shapes);
			}
		}
	}

	/// <summary>
	/// A triangle list: three floats (x, y, z) per vertex and three indices per triangle.
	/// </summary>
	public class TriangleIndexVertexArray
	{
		internal readonly int[] Indices;
		internal readonly float[] Vertices;

		public TriangleIndexVertexArray(int[] indices, float[] vertices)
		{
			Indices = indices;
			Vertices = vertices;
		}
	}

	/// <summary>
	/// A static triangle mesh. Jitter2 keeps its own tree of the triangles, so the two build flags
	/// change nothing.
	/// </summary>
	public class BvhTriangleMeshShape : CollisionShape
	{
		private readonly TriangleIndexVertexArray mMeshInterface;

		public BvhTriangleMeshShape(TriangleIndexVertexArray meshInterface, bool useQuantizedAabbCompression, bool buildBvh)
		{
			mMeshInterface = meshInterface;
		}

		internal override void CreateShapes(XnaMatrix _transform, List<RigidBodyShape> _shapes)
		{
			float[] afVertices = mMeshInterface.Vertices;
			JVector[] aVertices = new JVector[afVertices.Length / 3];
			for (int i = 0; i < aVertices.Length; i++)
			{
				XnaVector3 vertex = XnaVector3.Transform(new XnaVector3(afVertices[i * 3], afVertices[i * 3 + 1], afVertices[i * 3 + 2]), _transform);
				aVertices[i] = new JVector(vertex.X, vertex.Y, vertex.Z);
			}

			int[] aiIndices = SurfaceIndices(aVertices, mMeshInterface.Indices);
			if (aiIndices.Length == 0)
				return;

			TriangleMesh mesh = new TriangleMesh(aVertices, aiIndices, true);
			_shapes.AddRange(TriangleShape.CreateAllShapes(mesh));
		}

		/// <summary>
		/// Jitter2 lets bodies slide over the edges between triangles only on a clean surface whose
		/// triangles face outwards. So faces that two solids share (the same corners, facing each
		/// other) are dropped, and all triangles are turned if they enclose a negative volume. A face
		/// is a triangle, or two in a row that share an edge and a plane, as a quad gives them.
		/// </summary>
		private static int[] SurfaceIndices(JVector[] _aVertices, int[] _aiIndices)
		{
			int iTriangleCount = _aiIndices.Length / 3;
			bool[] abDropped = new bool[iTriangleCount];
			Dictionary<(JVector, JVector, JVector, JVector), (int, int, JVector)> faces = new Dictionary<(JVector, JVector, JVector, JVector), (int, int, JVector)>();
			JVector[] aCorners = new JVector[4];

			for (int t = 0; t < iTriangleCount; )
			{
				JVector vNormal = TriangleNormal(_aVertices, _aiIndices, t);
				for (int i = 0; i < 3; i++)
					aCorners[i] = _aVertices[_aiIndices[t * 3 + i]];
				aCorners[3] = JVector.MaxValue;

				int iCount = 1;
				if (t + 1 < iTriangleCount)
				{
					int iShared = 0;
					JVector vOther = JVector.MaxValue;
					for (int i = 0; i < 3; i++)
					{
						JVector vCorner = _aVertices[_aiIndices[(t + 1) * 3 + i]];
						if (Array.IndexOf(aCorners, vCorner, 0, 3) >= 0)
							iShared++;
						else
							vOther = vCorner;
					}

					JVector vNextNormal = TriangleNormal(_aVertices, _aiIndices, t + 1);
					float fDot = JVector.Dot(vNormal, vNextNormal);
					if (iShared == 2 && fDot > 0.0f && fDot * fDot > 0.9999f * vNormal.LengthSquared() * vNextNormal.LengthSquared())
					{
						aCorners[3] = vOther;
						iCount = 2;
					}
				}

				Array.Sort(aCorners, (a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.Z.CompareTo(b.Z));
				var key = (aCorners[0], aCorners[1], aCorners[2], aCorners[3]);
				if (faces.TryGetValue(key, out (int iFirst, int iCount, JVector vNormal) other))
				{
					if (JVector.Dot(other.vNormal, vNormal) < 0.0f)
					{
						for (int i = 0; i < other.iCount; i++)
							abDropped[other.iFirst + i] = true;
						for (int i = 0; i < iCount; i++)
							abDropped[t + i] = true;
					}
				}
				else
				{
					faces[key] = (t, iCount, vNormal);
				}
				t += iCount;
			}

			List<int> listIndices = new List<int>();
			double dVolume = 0.0;
			for (int t = 0; t < iTriangleCount; t++)
			{
				if (abDropped[t])
					continue;

				listIndices.Add(_aiIndices[t * 3]);
				listIndices.Add(_aiIndices[t * 3 + 1]);
				listIndices.Add(_aiIndices[t * 3 + 2]);
				dVolume += JVector.Dot(_aVertices[_aiIndices[t * 3]], TriangleNormal(_aVertices, _aiIndices, t));
			}

			if (dVolume < 0.0)
			{
				for (int i = 0; i < listIndices.Count; i += 3)
				{
					(listIndices[i + 1], listIndices[i + 2]) = (listIndices[i + 2], listIndices[i + 1]);
				}
			}
			return listIndices.ToArray();
		}

		private static JVector TriangleNormal(JVector[] _aVertices, int[] _aiIndices, int _iTriangle)
		{
			JVector a = _aVertices[_aiIndices[_iTriangle * 3]];
			return JVector.Cross(_aVertices[_aiIndices[_iTriangle * 3 + 1]] - a, _aVertices[_aiIndices[_iTriangle * 3 + 2]] - a);
		}

		/// <summary>
		/// As in Bullet, a moving triangle mesh gets no inertia.
		/// </summary>
		public override void CalculateLocalInertia(float mass, ref Vector3 inertia)
		{
			inertia = Vector3.Zero;
		}
	}
}
