// Stand-in for Lidgren.Network's NetPeerConfiguration (Lidgren is not served); the transport is
// handed on to LiteNetLib.
using System.Collections.Generic;

namespace Lidgren.Network
{
	public class NetPeerConfiguration
	{
		// Peers only connect when their application identifiers match.
		internal readonly string AppIdentifier;
		internal readonly HashSet<NetIncomingMessageType> m_enabledTypes = new HashSet<NetIncomingMessageType> { NetIncomingMessageType.StatusChanged, NetIncomingMessageType.Data };

		public NetPeerConfiguration(string appIdentifier)
		{
			AppIdentifier = appIdentifier;
		}

		// Local port to listen on; 0 takes any free port.
		public int Port { get; set; }

		public int MaximumConnections { get; set; } = 32;

		public void EnableMessageType(NetIncomingMessageType type)
		{
			m_enabledTypes.Add(type);
		}
	}
}
