namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// Quad indexes into a block shape's per-quad arrays (BlockLayout.QuadsPerShape): the five-quad
	/// slopes use 0 to 4, so Back is 5; the side quads follow from 6.
	/// </summary>
	public enum	BlockFace : byte
	{
		Right = 0,
		Left = 1,
		Top = 2,
		Bottom = 3,
		Front = 4,
		Back = 5,
		Side2 = 6,
		Side1 = 7,
		Side03 = 8,
		Side23 = 9,
		Side01 = 10,
		Side12 = 11,
	}
}
