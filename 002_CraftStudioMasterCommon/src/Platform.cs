/*
 * Operating system identifiers with fixed numeric values.
 */
namespace CraftStudioMasterCommon
{
	public enum Platform
	{
		Windows = 0,
		Linux = 1,
		OSX = 2
	}
}
