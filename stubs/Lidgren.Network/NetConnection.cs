// Stand-in for Lidgren.Network's NetConnection (Lidgren is not served): one remote peer, handed
// on to a LiteNetLib peer.
namespace Lidgren.Network
{
	public class NetConnection
	{
		internal readonly LiteNetLib.NetPeer m_peer;
		// Reason given to a local Disconnect, reported when LiteNetLib confirms it.
		internal string m_disconnectReason;

		internal NetConnection(LiteNetLib.NetPeer peer)
		{
			m_peer = peer;
		}

		public object Tag { get; set; }

		// The reason reaches the remote side with the disconnect, and this side's Disconnected message.
		public void Disconnect(string byeMessage)
		{
			m_disconnectReason = byeMessage;
			m_peer.Disconnect(NetPeer.EncodeReason(byeMessage));
		}
	}
}
