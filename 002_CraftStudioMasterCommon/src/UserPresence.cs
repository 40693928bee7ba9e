/*
 * Enums for roster entry status and type, account tiers and user presence.
 */
namespace CraftStudioMasterCommon
{
	public enum RosterEntryStatus
	{
		Confirmed,
		Unconfirmed,
		Blocked
	}

	public enum RosterEntryType
	{
		Friend,
		GroupChat
	}

	/// <summary>
	/// Backed by byte, so each account type fits in a single byte.
	/// </summary>
	public enum UserAccountType : byte
	{
		None = 0,
		Basic,
		Premium,
		Funder,
		Supporter,
		ExtraSupporter,
		MasterOfAwesomeness,
		PremiumFreeWeekEnd
	}

	public enum UserPresence
	{
		Offline,
		Online,
		Count
	}
}
