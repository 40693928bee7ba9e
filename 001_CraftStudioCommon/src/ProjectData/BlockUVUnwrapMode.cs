namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// Byte values 0 to 2; keep them fixed so stored unwrap modes decode unchanged.
	/// </summary>
	public enum BlockUVUnwrapMode : byte
	{
		Collapsed = 0,
		Full = 1,
		Custom = 2,
		/// <summary>
		/// Alias of Full, the cross layout that older model files stored only the origin of.
		/// </summary>
		Cross = Full
	}
}
