namespace CraftStudioMasterCommon
{
	/// <summary>
	/// Mixed into the hash of a saved login, so that only a file this code wrote checks out.
	/// </summary>
	static class Obscured
	{
		// Ticks of the build's date.
		public const long BuildTime = 634770720000000000;
	}
}
