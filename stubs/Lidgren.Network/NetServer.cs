// Stand-in for Lidgren.Network's NetServer (Lidgren is not served): accepts peers with the same
// application identifier, handing the transport on to LiteNetLib.
using System.Collections.Generic;

namespace Lidgren.Network
{
	public class NetServer : NetPeer
	{
		public NetServer(NetPeerConfiguration config) : base(config)
		{
			m_listener.ConnectionRequestEvent += request =>
			{
				if (m_manager.ConnectedPeersCount >= m_configuration.MaximumConnections)
					request.Reject(EncodeReason("Server full"));
				else
					request.AcceptIfKey(m_configuration.AppIdentifier);
			};
		}

		/// <summary>
		/// A copy of the list of connected peers.
		/// </summary>
		public List<NetConnection> Connections
		{
			get { return new List<NetConnection>(m_connections.Values); }
		}

		public void SendMessage(NetOutgoingMessage msg, List<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
		{
			foreach (NetConnection recipient in recipients)
				SendTo(recipient.m_peer, msg, method, sequenceChannel);
		}
	}
}
