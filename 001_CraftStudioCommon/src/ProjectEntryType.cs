/*
 * Byte codes for project entry kinds; members are listed out of numeric order but cover 0 to 9
 * once each, so the zero default is Model.
 */
namespace CraftStudioCommon
{	
	public enum ProjectEntryType : byte
	{
		Sprite = 5,
		Model = 0,
		ModelAnimation = 6,
		Map = 1,
		TileSet = 3,
		Scene = 2,
		Script = 7,
		Document = 4,
		Sound = 8,
		Font = 9,
	}
}
