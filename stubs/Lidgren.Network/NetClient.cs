// Stand-in for Lidgren.Network's NetClient (Lidgren is not served): one connection to a server,
// handing the transport on to LiteNetLib.
namespace Lidgren.Network
{
	public class NetClient : NetPeer
	{
		private LiteNetLib.NetPeer m_serverPeer;

		public NetClient(NetPeerConfiguration config) : base(config) { }

		public NetConnectionStatus ConnectionStatus
		{
			get
			{
				return m_serverPeer != null && m_serverPeer.ConnectionState == LiteNetLib.ConnectionState.Connected
					? NetConnectionStatus.Connected : NetConnectionStatus.Disconnected;
			}
		}

		/// <summary>
		/// Starts connecting; a StatusChanged message tells when it is done or has failed.
		/// </summary>
		public void Connect(string host, int port)
		{
			m_serverPeer = m_manager.Connect(host, port, m_configuration.AppIdentifier);
		}

		public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
		{
			// Dropped when not connected.
			if (ConnectionStatus == NetConnectionStatus.Connected)
				SendTo(m_serverPeer, msg, method, sequenceChannel);
		}
	}
}
