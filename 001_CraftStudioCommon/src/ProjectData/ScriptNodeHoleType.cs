/*
 * Byte-backed kinds of script node holes, numbered without gaps from 0 to 35 and grouped by blank
 * lines into slots, value types, game object, components, assets and setting enums.
 */
namespace CraftStudioCommon.ProjectData
{
	public enum ScriptNodeHoleType : byte
	{
		EventType = 0,
		Variable = 1,
		Function = 2,
		Expression = 3,
		
		Number = 4,
		String = 5,
		Boolean = 6,
		
		Vector3 = 7,
		Quaternion = 8,
		Ray = 9,
		
		StringValue = 10,
		NumberValue = 11,
		BooleanValue = 12,

        GameObject = 13,

        /// <summary>
        /// Component holes use 14 to 21, not GameObjectComponentType's 0 to 7, and include
        /// RendererComponent, which that enum lacks.
        /// </summary>
        TransformComponent = 14,
        RendererComponent = 15,
        ModelRendererComponent = 16,
        MapRendererComponent = 17,
        TextRendererComponent = 18,
        CameraComponent = 19,
        PhysicsComponent = 20,
        NetworkSyncComponent = 21,

        Model = 22,
        ModelAnimation = 23,
        Map = 24,
        TileSet = 25,
        Scene = 26,
        Script = 27,
        Sound = 28,
        SoundInstance = 29,
        Font = 30,

        MapBlockOrientation = 31,
        MapBlockOrientationValue = 32,

        TextAlignment = 33,
        CameraProjectionMode = 34,

        PhysicsBodyType = 35,
	}
}
