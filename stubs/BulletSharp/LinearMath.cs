// Stand-in for BulletSharp's vector, matrix and motion state (BulletSharp is not served); the
// simulation is handed on to Jitter2. Both types convert to and from the XNA ones without a cast.
using Jitter2.LinearMath;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using XnaQuaternion = Microsoft.Xna.Framework.Quaternion;

namespace BulletSharp
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 Zero = new Vector3(0.0f, 0.0f, 0.0f);

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static implicit operator XnaVector3(Vector3 v) => new XnaVector3(v.X, v.Y, v.Z);
		public static implicit operator Vector3(XnaVector3 v) => new Vector3(v.X, v.Y, v.Z);

		internal JVector ToJitter() => new JVector(X, Y, Z);
		internal static Vector3 FromJitter(JVector v) => new Vector3(v.X, v.Y, v.Z);
	}

	/// <summary>
	/// A rigid transform, row-vector convention as XNA's (translation in the fourth row).
	/// </summary>
	public struct Matrix
	{
		internal XnaMatrix Xna;

		public static implicit operator XnaMatrix(Matrix m) => m.Xna;
		public static implicit operator Matrix(XnaMatrix m) => new Matrix { Xna = m };

		internal JVector Origin => new JVector(Xna.M41, Xna.M42, Xna.M43);

		internal JQuaternion Rotation
		{
			get
			{
				// Any scale is dropped, as a rigid body has none.
				Xna.Decompose(out XnaVector3 vScale, out XnaQuaternion qRotation, out XnaVector3 vTranslation);
				return new JQuaternion(qRotation.X, qRotation.Y, qRotation.Z, qRotation.W);
			}
		}

		internal static Matrix FromJitter(JVector origin, JQuaternion rotation)
		{
			return XnaMatrix.CreateFromQuaternion(new XnaQuaternion(rotation.X, rotation.Y, rotation.Z, rotation.W)) * XnaMatrix.CreateTranslation(origin.X, origin.Y, origin.Z);
		}
	}

	/// <summary>
	/// Gives a body its starting transform, and a kinematic body its transform at each step.
	/// </summary>
	public class DefaultMotionState
	{
		public Matrix WorldTransform { get; set; }

		public DefaultMotionState(Matrix startTrans)
		{
			WorldTransform = startTrans;
		}
	}
}
