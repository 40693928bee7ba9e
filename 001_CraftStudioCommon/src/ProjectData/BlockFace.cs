namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// Six faces numbered 0 to 5, so the value can index a six-element per-face array; renumbering
	/// would shift such indexing.
	/// </summary>
	public enum	BlockFace : byte
	{
		Front = 0,
		Right = 1,
		Back = 2,
		Left = 3,
		Top = 4,
		Bottom = 5,
	}
}
