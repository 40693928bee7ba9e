using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
	/// <summary>
	/// Integer 3D vector, used for block positions, block sizes and chunk coordinates.
	/// </summary>
	public struct IntVector3
	{
		public int X;
		public int Y;
		public int Z;

		/// <summary>
		/// Sets all three components to one value, e.g. IntVector3(2) is (2, 2, 2).
		/// </summary>
		public IntVector3(int _iValue) : this(_iValue, _iValue, _iValue)
		{
		}

		public IntVector3(int _iX, int _iY, int _iZ)
		{
			X = _iX;
			Y = _iY;
			Z = _iZ;
		}

		/// <summary>
		/// Components wrap on overflow, as C# arithmetic is unchecked by default.
		/// </summary>
		public static IntVector3 operator +(IntVector3 _a, IntVector3 _b) { return new IntVector3(_a.X + _b.X, _a.Y + _b.Y, _a.Z + _b.Z); }
		public static IntVector3 operator -(IntVector3 _a, IntVector3 _b) { return new IntVector3(_a.X - _b.X, _a.Y - _b.Y, _a.Z - _b.Z); }
		// Component-wise product, e.g. chunk coordinates times the chunk size.
		public static IntVector3 operator *(IntVector3 _a, IntVector3 _b) { return new IntVector3(_a.X * _b.X, _a.Y * _b.Y, _a.Z * _b.Z); }
		public static bool operator ==(IntVector3 _a, IntVector3 _b) { return _a.X == _b.X && _a.Y == _b.Y && _a.Z == _b.Z; }
		public static bool operator !=(IntVector3 _a, IntVector3 _b) { return !(_a == _b); }

		public override bool Equals(object _obj) { return _obj is IntVector3 && this == (IntVector3)_obj; }
		/// <summary>
		/// Equal vectors hash alike, so the type can key a dictionary, as the map's chunks are
		/// keyed.
		/// </summary>
		public override int GetHashCode() { return System.HashCode.Combine(X, Y, Z); }

		public Vector3 ToVector3() { return new Vector3(X, Y, Z); }
	}
}
