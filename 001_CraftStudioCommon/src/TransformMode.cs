/*
 * Byte-backed transform aspects valued 0 to 4, with Position as the zero default.
 */
namespace CraftStudioCommon
{
	public enum TransformMode : byte
	{
		Position = 0,
		Orientation = 1,
		BlockSize = 2,
		PivotOffset = 3,
		Scale = 4	
	}
}
