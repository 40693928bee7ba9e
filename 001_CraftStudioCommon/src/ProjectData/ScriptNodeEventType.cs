/*
 * Byte-backed script event kinds valued 0 to 3, with Awake as the zero default.
 */
namespace CraftStudioCommon.ProjectData
{
	public enum ScriptNodeEventType : byte
	{
		Awake = 0,
		Start = 1,
		Update = 2,
        Message = 3
	}
}
