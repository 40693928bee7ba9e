// Stand-in for Lidgren.Network's NetIncomingMessage and NetOutgoingMessage (Lidgren is not
// served); the transport is handed on to LiteNetLib.
namespace Lidgren.Network
{
	public class NetIncomingMessage : NetBuffer
	{
		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] data, int offset, int length)
			: base(data, offset, length)
		{
			MessageType = type;
			SenderConnection = sender;
		}

		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender)
		{
			MessageType = type;
			SenderConnection = sender;
		}

		public NetIncomingMessageType MessageType { get; private set; }

		// Null where the message comes from no connection.
		public NetConnection SenderConnection { get; private set; }
	}

	public class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage(int initialCapacity) : base(initialCapacity) { }
	}
}
