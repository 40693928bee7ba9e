/*
 * Shared constants and message-type enums that both sides of the master-server connection use to
 * agree on where to connect, which protocol version to speak and how each message is tagged.
 */
namespace CraftStudioMasterCommon
{
	using System;

	public static class Network
	{
		public const string MasterAppIdentifier = "CraftStudioMaster";

		public const string MasterHostname = "master-server.example";

		public const string CraftStudioWebsite = "master-server.example";

		public const int MasterPort = 4231;

		public const UInt16 ProtocolVersion = 8;

		public const UInt16 CurrentServerAdFormatVersion = 1;

		public const int ServerSaltLength = 32;

		public enum ServerMessageType
		{
			DeprecatedAdvertiseServer,
			AdvertiseServer,
		}

		public enum MasterClientMessageType
		{
			/// <summary>
			/// Explicit starting values fix the numbers: GetServerAuthenticationKey is 7,
			/// RequestServerIntroduction 8 and RequestPublicProjects 9, then numbering restarts at
			/// 11, so GetMyProjectsList is 12 and SendChatMessage 17.
			/// </summary>
			GetServerAuthenticationKey = 7,
			RequestServerIntroduction,
			RequestPublicProjects,
			GetOnlinePlayersCount = 11,
			GetMyProjectsList,
			GetRoster,
			AddRosterEntry,
			ConfirmRosterEntry,
			RemoveRosterEntry,
			SendChatMessage,
		}

		public enum MasterServerMessageType
		{
			ServerAuthenticationKey = 3,
			ServerIntroductionTicket,
			PublicProjectsList,
			OnlinePlayersCount = 9,
			ProjectsList,
			Roster,
			RosterEntryAdded,
			AddRosterEntryTicket,
			RosterEntryConfirmed,
			ConfirmRosterEntryTicket,
			RosterEntryRemoved,
			RemoveRosterEntryTicket,
			UserPresenceUpdated,
			ChatMessage,
			SendChatMessageTicket,
		}

		public enum ProjectFilter
		{
			None,
			Featured,
			Game,
			Movie
		}
	}
}
