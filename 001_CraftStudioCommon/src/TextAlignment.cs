/*
 * Int-backed text alignment with Left as the zero default, then Center and Right.
 */
namespace CraftStudioCommon
{
	public enum TextAlignment : int
	{
		Left = 0,
		Center = 1,
		Right = 2
	}
}
