using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
	/// <summary>
	/// Matrix and quaternion operations, each over MonoGame's own math.
	/// </summary>
	public static class MonoHelpers
	{
		public static Matrix MatrixIdentity { get { return Matrix.Identity; } }
		public static Quaternion QuaternionIdentity { get { return Quaternion.Identity; } }

		/// <summary>
		/// Gives a × b. With XNA's row vectors, the product applies a first, then b, so swapping
		/// the arguments changes the result.
		/// </summary>
		public static Matrix MatrixMultiply(Matrix _a, Matrix _b) { return Matrix.Multiply(_a, _b); }
		public static Matrix MatrixCreateRotationX(float _fRadians) { return Matrix.CreateRotationX(_fRadians); }
		public static Matrix MatrixCreateRotationY(float _fRadians) { return Matrix.CreateRotationY(_fRadians); }
		public static Matrix MatrixCreateRotationZ(float _fRadians) { return Matrix.CreateRotationZ(_fRadians); }
		public static Matrix MatrixCreateTranslation(Vector3 _vPosition) { return Matrix.CreateTranslation(_vPosition); }
		public static Matrix MatrixCreateScale(Vector3 _vScale) { return Matrix.CreateScale(_vScale); }
		public static Matrix MatrixCreateFromQuaternion(Quaternion _q) { return Matrix.CreateFromQuaternion(_q); }
		public static Matrix MatrixInvert(Matrix _m) { return Matrix.Invert(_m); }
		public static Vector3 MatrixGetTranslation(Matrix _m) { return _m.Translation; }
		public static void MatrixDecompose(Matrix _m, out Vector3 _vScale, out Quaternion _qRotation, out Vector3 _vTranslation) { _m.Decompose(out _vScale, out _qRotation, out _vTranslation); }

		public static Quaternion QuaternionCreateFromRotationMatrix(Matrix _m) { return Quaternion.CreateFromRotationMatrix(_m); }
		/// <summary>
		/// Quaternion products do not commute, so keep the operand order callers pass.
		/// </summary>
		public static Quaternion QuaternionMultiply(Quaternion _a, Quaternion _b) { return Quaternion.Multiply(_a, _b); }
		/// <summary>
		/// For a unit quaternion the inverse equals the conjugate and undoes its rotation.
		/// </summary>
		public static Quaternion QuaternionInverse(Quaternion _q) { return Quaternion.Inverse(_q); }
		/// <summary>
		/// Normalizes through the ref, so the caller's own quaternion changes.
		/// </summary>
		public static void NormalizeQuaternion(ref Quaternion _q) { _q.Normalize(); }
	}
}
