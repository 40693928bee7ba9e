// Stand-in for Lidgren.Network's NetPeer, the base of NetServer and NetClient (Lidgren is not
// served). The transport is handed on to a LiteNetLib NetManager; its events are polled on the
// caller's thread inside ReadMessage and turned into incoming messages.
using System;
using System.Collections.Generic;
using LiteNetLib;

namespace Lidgren.Network
{
	public class NetPeer
	{
		protected readonly NetPeerConfiguration m_configuration;
		protected readonly EventBasedNetListener m_listener = new EventBasedNetListener();
		protected readonly NetManager m_manager;
		protected readonly Dictionary<LiteNetLib.NetPeer, NetConnection> m_connections = new Dictionary<LiteNetLib.NetPeer, NetConnection>();
		private readonly Queue<NetIncomingMessage> m_releasedMessages = new Queue<NetIncomingMessage>();

		public NetPeer(NetPeerConfiguration config)
		{
			m_configuration = config;
			m_manager = new NetManager(m_listener);
			// Lidgren offers 32 sequence channels per delivery method.
			m_manager.ChannelsCount = 32;

			m_listener.PeerConnectedEvent += peer =>
			{
				NetConnection connection = new NetConnection(peer);
				m_connections[peer] = connection;
				ReleaseStatus(connection, NetConnectionStatus.Connected, "");
			};
			m_listener.PeerDisconnectedEvent += (peer, info) =>
			{
				// LiteNetLib gives no peer when the host name does not resolve.
				NetConnection connection = null;
				if (peer != null && !m_connections.Remove(peer, out connection))
					connection = new NetConnection(peer);
				ReleaseStatus(connection, NetConnectionStatus.Disconnected, DisconnectReason(connection, info));
			};
			m_listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
			{
				NetConnection connection;
				m_connections.TryGetValue(peer, out connection);
				ArraySegment<byte> data = reader.GetRemainingBytesSegment();
				Release(new NetIncomingMessage(NetIncomingMessageType.Data, connection, data.Array, data.Offset, data.Count));
				reader.Recycle();
			};
			m_listener.NetworkLatencyUpdateEvent += (peer, latency) =>
			{
				NetConnection connection;
				if (!m_connections.TryGetValue(peer, out connection))
					return;
				NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.ConnectionLatencyUpdated, connection);
				msg.Write(peer.RoundTripTime / 1000f);
				Release(msg);
			};
		}

		public void Start()
		{
			if (!m_manager.Start(m_configuration.Port))
				throw new InvalidOperationException("Could not bind to port " + m_configuration.Port);
		}

		/// <summary>
		/// Returns the next incoming message, or null when there is none.
		/// </summary>
		public NetIncomingMessage ReadMessage()
		{
			if (m_releasedMessages.Count == 0)
				m_manager.PollEvents();
			return m_releasedMessages.Count > 0 ? m_releasedMessages.Dequeue() : null;
		}

		// Messages are not pooled: the garbage collector reclaims them.
		public void Recycle(NetIncomingMessage msg) { }

		public NetOutgoingMessage CreateMessage(int initialCapacity)
		{
			return new NetOutgoingMessage(initialCapacity);
		}

		/// <summary>
		/// Disconnects every connection with the given reason and closes the socket.
		/// </summary>
		public void Shutdown(string bye)
		{
			foreach (NetConnection connection in m_connections.Values)
				connection.m_disconnectReason = bye;
			m_manager.DisconnectAll(EncodeReason(bye));
			m_manager.Stop();
			m_releasedMessages.Clear();
		}

		internal static byte[] EncodeReason(string reason)
		{
			NetBuffer buffer = new NetBuffer();
			buffer.Write(reason);
			byte[] data = new byte[buffer.m_lengthBytes];
			Buffer.BlockCopy(buffer.m_data, 0, data, 0, data.Length);
			return data;
		}

		// The reason given to Disconnect on either side, else what LiteNetLib tells.
		private static string DisconnectReason(NetConnection connection, DisconnectInfo info)
		{
			if (info.Reason == LiteNetLib.DisconnectReason.DisconnectPeerCalled && connection?.m_disconnectReason != null)
				return connection.m_disconnectReason;
			if (info.AdditionalData != null && info.AdditionalData.AvailableBytes > 0)
			{
				ArraySegment<byte> data = info.AdditionalData.GetRemainingBytesSegment();
				try
				{
					return new NetBuffer(data.Array, data.Offset, data.Count).ReadString();
				}
				catch (Exception)
				{
				}
			}
			return info.Reason.ToString();
		}

		protected static DeliveryMethod ToDeliveryMethod(NetDeliveryMethod method)
		{
			switch (method)
			{
				case NetDeliveryMethod.UnreliableSequenced:
					return DeliveryMethod.Sequenced;
				case NetDeliveryMethod.ReliableSequenced:
					return DeliveryMethod.ReliableSequenced;
				default:
					return DeliveryMethod.ReliableOrdered;
			}
		}

		protected static void SendTo(LiteNetLib.NetPeer recipient, NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
		{
			recipient.Send(msg.m_data, 0, msg.m_lengthBytes, (byte)sequenceChannel, ToDeliveryMethod(method));
		}

		private void ReleaseStatus(NetConnection connection, NetConnectionStatus status, string reason)
		{
			NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.StatusChanged, connection);
			msg.Write((byte)status);
			msg.Write(reason);
			Release(msg);
		}

		private void Release(NetIncomingMessage msg)
		{
			if (m_configuration.m_enabledTypes.Contains(msg.MessageType))
				m_releasedMessages.Enqueue(msg);
		}
	}
}
