// Stand-in for Lidgren.Network's enums (Lidgren is not served); the transport is handed on to
// LiteNetLib. Only the members the code uses.
namespace Lidgren.Network
{
	public enum NetIncomingMessageType
	{
		// Carries the NetConnectionStatus as a byte, then the reason string.
		StatusChanged,
		// Carries the bytes the sender wrote.
		Data,
		// Carries the round trip time in seconds as a float; off until enabled in the configuration.
		ConnectionLatencyUpdated,
	}

	public enum NetConnectionStatus : byte
	{
		Connected,
		Disconnected,
	}

	public enum NetDeliveryMethod
	{
		UnreliableSequenced,
		ReliableSequenced,
		ReliableOrdered,
	}
}
