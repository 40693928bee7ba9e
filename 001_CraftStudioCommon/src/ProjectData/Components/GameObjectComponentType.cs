/*
 * Byte-backed component kinds, numbered without gaps from 0 (Transform) to 7 (TextRenderer).
 */
namespace CraftStudioCommon.ProjectData.Components
{
	public enum GameObjectComponentType : byte
	{
		Transform = 0,
		Camera = 1,
		ModelRenderer = 2,
		MapRenderer = 3,
		ScriptedBehavior = 4,
		Physics = 5,
        NetworkSync = 6,
        TextRenderer = 7,
	}
}
