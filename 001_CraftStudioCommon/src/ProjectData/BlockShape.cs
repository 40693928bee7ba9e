/*
 * Byte-backed block shapes numbered 0 to 11, with None at 0xFF, so a zeroed or default value reads
 * as Cube, not None.
 */
namespace CraftStudioCommon.ProjectData
{
	public enum BlockShape : byte
	{
		Cube = 0,
		Pane = 1,
		Stairs = 2,
		Slope = 3,
		InvertedSlope = 4,
		HorizontalSlab = 5,
		VerticalSlab = 6,
		Post = 7,
		InvertedStairs = 8,
		StairsCorner = 9,
		SlopeCorner = 10,
		PaneCorner = 11,
        None = (0xFF)
	}
}
