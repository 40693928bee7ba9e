// Stand-in for Lidgren.Network's XNA read extensions (Lidgren is not served).
using Microsoft.Xna.Framework;

namespace Lidgren.Network.Xna
{
	public static class XNAExtensions
	{
		public static Vector2 ReadVector2(this NetBuffer message)
		{
			return new Vector2(message.ReadSingle(), message.ReadSingle());
		}

		public static Vector3 ReadVector3(this NetBuffer message)
		{
			return new Vector3(message.ReadSingle(), message.ReadSingle(), message.ReadSingle());
		}
	}
}
