// Stand-in for Lidgren.Network's NetBuffer (Lidgren is not served); the transport is handed on to
// LiteNetLib. Byte-aligned, little-endian; strings are a 7-bit variable length then UTF-8 bytes.
using System;
using System.IO;
using System.Text;

namespace Lidgren.Network
{
	public class NetBuffer
	{
		internal byte[] m_data = new byte[16];
		internal int m_lengthBytes;
		internal int m_readPosition;

		internal NetBuffer(byte[] data, int offset, int length)
		{
			m_data = new byte[Math.Max(length, 1)];
			Buffer.BlockCopy(data, offset, m_data, 0, length);
			m_lengthBytes = length;
		}

		internal NetBuffer(int capacity)
		{
			m_data = new byte[Math.Max(capacity, 1)];
		}

		public NetBuffer() { }

		// Reading past the written bytes throws, as callers catch it as an invalid message.
		private int Take(int count)
		{
			if (m_readPosition + count > m_lengthBytes)
				throw new EndOfStreamException("Trying to read past the buffer size");
			int at = m_readPosition;
			m_readPosition += count;
			return at;
		}

		public byte ReadByte() { return m_data[Take(1)]; }
		/// <summary>
		/// Reads and writes a whole byte in this stub, unlike Lidgren, which packs a bool into a
		/// single bit.
		/// </summary>
		public bool ReadBoolean() { return ReadByte() != 0; }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(m_data, Take(2)); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(m_data, Take(4)); }
		public float ReadSingle() { return BitConverter.ToSingle(m_data, Take(4)); }
		public float ReadFloat() { return ReadSingle(); }
		public double ReadDouble() { return BitConverter.ToDouble(m_data, Take(8)); }

		public string ReadString()
		{
			int length = 0;
			for (int shift = 0; ; shift += 7)
			{
				if (shift > 28)
					throw new InvalidDataException("Bad string length");
				byte b = ReadByte();
				length |= (b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					break;
			}
			if (length < 0)
				throw new InvalidDataException("Bad string length");
			return Encoding.UTF8.GetString(m_data, Take(length), length);
		}

		private void Put(ReadOnlySpan<byte> bytes)
		{
			if (m_lengthBytes + bytes.Length > m_data.Length)
				Array.Resize(ref m_data, Math.Max(m_data.Length * 2, m_lengthBytes + bytes.Length));
			bytes.CopyTo(m_data.AsSpan(m_lengthBytes));
			m_lengthBytes += bytes.Length;
		}

		public void Write(byte source) { Put(new[] { source }); }
		public void Write(bool source) { Write((byte)(source ? 1 : 0)); }
		public void Write(uint source) { Put(BitConverter.GetBytes(source)); }
		public void Write(ushort source) { Put(BitConverter.GetBytes(source)); }
		public void Write(float source) { Put(BitConverter.GetBytes(source)); }
		public void Write(double source) { Put(BitConverter.GetBytes(source)); }

		public void Write(string source)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(source ?? "");
			uint length = (uint)bytes.Length;
			while (length >= 0x80)
			{
				Write((byte)(length | 0x80));
				length >>= 7;
			}
			Write((byte)length);
			Put(bytes);
		}
	}
}
