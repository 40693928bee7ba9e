namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// Four orientations numbered 0 to 3, each an integer step from North.
	/// </summary>
	public enum BlockOrientation : byte
	{
		North = 0,
		/// <summary>
		/// Alias of North, so both names give byte 0 and compare equal.
		/// </summary>
		Default = North,
		/// <summary>
		/// No rotation: also North.
		/// </summary>
		None = North,
		East = 1,
		South = 2,
		West = 3,
	}
}
