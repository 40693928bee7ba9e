/*
 * Int-backed project kind; a zeroed or default value is Game.
 */
namespace CraftStudioCommon
{
	public enum ProjectType : int 
	{
		Game = 0,
		Movie = 1,
	}
}
