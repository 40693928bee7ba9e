using System.IO;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.Serialization
{
	/// <summary>
	/// Reads and writes XNA values: floats in X, Y, Z(, W) order; Point and IntVector3 as signed
	/// 32-bit ints, since UV offsets and chunk keys go negative.
	/// </summary>
	public static class BinaryExtensions
	{
		/// <summary>
		/// Each Write must match its Read below in field order. A change to only one side shifts
		/// every later field in the stream.
		/// </summary>
		public static void Write(this BinaryWriter _writer, Vector2 _v) { _writer.Write(_v.X); _writer.Write(_v.Y); }
		public static void Write(this BinaryWriter _writer, Vector3 _v) { _writer.Write(_v.X); _writer.Write(_v.Y); _writer.Write(_v.Z); }
		public static void Write(this BinaryWriter _writer, Quaternion _q) { _writer.Write(_q.X); _writer.Write(_q.Y); _writer.Write(_q.Z); _writer.Write(_q.W); }
		public static void Write(this BinaryWriter _writer, Point _p) { _writer.Write(_p.X); _writer.Write(_p.Y); }
		public static void Write(this BinaryWriter _writer, IntVector3 _v) { _writer.Write(_v.X); _writer.Write(_v.Y); _writer.Write(_v.Z); }

		/// <summary>
		/// C# evaluates arguments left to right, so the reads happen in X, Y, Z order, the order
		/// written above.
		/// </summary>
		public static Vector2 ReadVector2(this BinaryReader _reader) { return new Vector2(_reader.ReadSingle(), _reader.ReadSingle()); }
		public static Vector3 ReadVector3(this BinaryReader _reader) { return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle()); }
		/// <summary>
		/// W comes last, matching both the writer and the constructor's argument order.
		/// </summary>
		public static Quaternion ReadQuaternion(this BinaryReader _reader) { return new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle()); }
		public static Point ReadPoint(this BinaryReader _reader) { return new Point(_reader.ReadInt32(), _reader.ReadInt32()); }
		public static IntVector3 ReadIntVector3(this BinaryReader _reader) { return new IntVector3(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32()); }
	}
}
