/*
 * Byte-backed kinds of visual script nodes, numbered without gaps from 0 to 163 and grouped by
 * blank lines: control flow, values and operators, math, vector, ray, plane and quaternion
 * helpers, then scene, input, screen, audio, physics, game object, transform, camera, renderer,
 * map, tile set and sound operations. Several names also appear in ScriptNodeHoleType with
 * different numbers, so casting a value between the two enums changes its meaning.
 */
namespace CraftStudioCommon.ProjectData
{
	public enum ScriptNodeType : byte
	{
		/// <summary>
		/// Zero, so a zeroed or default value reads as Undefined rather than as any real node.
		/// </summary>
		Undefined = 0,
		
		Event = 1,
		
		If = 2,
		Else = 3,
		ElseIf = 4,

		While = 5,
		For = 6,
		ForEach = 7,

        Comment = 8,

		BooleanNot = 9,
		BooleanOp = 10,
		Compare = 11,

		DefineLocalVariable = 12,
		SetValue = 13,
		GetValue = 14,
		
		/// <summary>
		/// These literal node values (15 to 18) differ from ScriptNodeHoleType's StringValue,
		/// NumberValue and BooleanValue (10 to 12), and NilValue has no hole counterpart.
		/// </summary>
		StringValue = 15,
		NumberValue = 16,
		BooleanValue = 17,
		NilValue = 18,
		
		BigFourOp = 19,
		Concatenate = 20,
		
		MathAbs = 21,
		MathRoundFloorCeil = 22,
		MathMinMax = 23,
		MathClamp = 24,
		MathRandomFloat = 25,
		MathRandomInt = 26,
		MathCosSinTan = 27,
		MathAtan2 = 28,
		MathDegreesRadians = 29,
		
		Vector3New = 30,
		Vector3NewSingle = 31,
		Vector3Length = 32,
		Vector3Normalize = 33,
		Vector3Normalized = 34,
		Vector3Distance = 35,
		Vector3Interpolation = 36,
		Vector3Cross = 37,
		Vector3Dot = 38,
		Vector3Angle = 39,
		Vector3Transform = 40,

		RayNew = 41,
		RayIntersects = 42,
		
		PlaneNew = 43,

		QuaternionFromAxisAngle = 44,
		QuaternionSlerp = 45,
		
		Print = 46,

        FindAsset = 47,
        LoadScene = 48,
        AppendScene = 49,
		Instantiate = 50,
        FindGameObject = 51,
        CreateGameObject = 52,
        Destroy = 53,
        Exit = 54,

        InputGetAxisValue = 55,
        InputIsButtonDown = 56,
        InputWasButtonJustPressed = 57,
        InputWasButtonJustReleased = 58,
        InputSetMouseVisible = 59,
        InputLockOrUnlockMouse = 60,
        InputGetMousePositionOrDelta = 61,

        ScreenGetSize = 62,
        ScreenSetSize = 63,
        ScreenSetResizable = 64,

        AudioSetMasterVolume = 65,

        PhysicsSetGravity = 66,

        GameObjectGetName = 67, 
        GameObjectSetName = 68, 
        GameObjectGetParent = 69, 
        GameObjectSetParent = 70, 
        GameObjectFindChild = 71, 
        GameObjectGetChildren = 72, 
        /// <summary>
        /// GameObjectGetComponent (73) is a node type; the component kinds it deals with are
        /// GameObjectComponentType values 0 to 7, a separate numbering.
        /// </summary>
        GameObjectGetComponent = 73, 
        GameObjectCreateComponent = 74, 
        GameObjectGetScriptedBehavior = 75, 
        GameObjectCreateScriptedBehavior = 76, 
        GameObjectSendMessage = 77, 

        TransformSetPosition = 78,
        TransformSetOrientation = 79,
        TransformSetEulerAngles = 80,
        TransformSetLocalScale = 81,
        TransformGetPosition = 82,
        TransformGetOrientation = 83,
        TransformGetEulerAngles = 84,
        TransformGetLocalScale = 85,
        TransformMove = 86,
        TransformRotate = 87,
        TransformRotateEulerAngles = 88,
        TransformLookAt = 89,

        CameraSetProjectionMode = 90,
        /// <summary>
        /// CameraProjectionMode is 91 here but 34 in ScriptNodeHoleType; the shared name does not
        /// mean a shared value.
        /// </summary>
        CameraProjectionMode = 91,
        CameraSetFOV = 92,
        CameraSetOrthographicScale = 93,
        CameraSetRenderViewportPosition = 94,
        CameraSetRenderViewportSize = 95,
        CameraCreateRay = 96,

        RendererSetOpacity = 97,
        RendererGetOpacity = 98,

        ModelRendererSetModel = 99,
        ModelRendererGetModel = 100,
        ModelRendererSetAnimation = 101,
        ModelRendererGetAnimation = 102,
        ModelRendererSetAnimationTime = 103,
        ModelRendererStartAnimationPlayback = 104,
        ModelRendererStopAnimationPlayback = 105,
        ModelRendererIsAnimationPlaying = 106,
        ModelRendererGetBlockTransform = 107,

        MapRendererSetMap = 108,
        MapRendererGetMap = 109,
        MapRendererSetTileSet = 110,
        MapRendererGetTileSet = 111,

        TextRendererSetFont = 112,
        TextRendererGetFont = 113,
        TextRendererSetText = 114,
        TextRendererGetText = 115,
        TextRendererSetAlignment = 116,
        TextRendererGetAlignment = 117,
        /// <summary>
        /// TextAlignment here (118) is a node type, unrelated in value to the int-backed
        /// CraftStudioCommon.TextAlignment (0 to 2) and to ScriptNodeHoleType.TextAlignment (33).
        /// </summary>
        TextAlignment = 118,
        TextRendererGetTextWidth = 119,

        PhysicsSetBodyType = 120,
        /// <summary>
        /// PhysicsBodyType is 121 as a node type and 35 as a hole type.
        /// </summary>
        PhysicsBodyType = 121,
        PhysicsSetMass = 122,
        PhysicsSetFreezePositionOrRotation = 123,
        PhysicsSetupAsBox = 124,
        PhysicsSetupAsSphere = 125,
        PhysicsSetupAsCapsule = 126,
        PhysicsSetupAsMap = 127,
        PhysicsWarpPosition = 128,
        PhysicsOffsetPosition = 129,
        PhysicsWarpEulerAngles = 130,
        PhysicsWarpOrientation = 131,
        PhysicsOffsetEulerAngles = 132,
        PhysicsOffsetOrientation = 133,
        PhysicsGetLinearVelocity = 134,
        PhysicsSetLinearVelocity = 135,
        PhysicsGetAngularVelocity = 136,
        PhysicsSetAngularVelocity = 137,
        PhysicsApplyForceOrImpulse = 138,
        PhysicsApplyTorqueOrAngularImpulse = 139,
        PhysicsGetFriction = 140,
        PhysicsSetFriction = 141,
        PhysicsGetAnisotropicFriction = 142,
        PhysicsSetAnisotropicFriction = 143,

        MapGetBlockIDAt = 144,
        MapGetBlockOrientationAt = 145,
        MapSetBlockAt = 146,
        /// <summary>
        /// MapBlockOrientation is 147 here and 31 in ScriptNodeHoleType; neither matches
        /// BlockOrientation's 0 to 3 range.
        /// </summary>
        MapBlockOrientation = 147,
        TileSetGetBlockTypeShape = 148,

        SoundPlay = 149,
        SoundCreateInstance = 150,
        SoundInstancePlay = 151,
        SoundInstanceStop = 152,
        SoundInstancePause = 153,
        SoundInstanceResume = 154,
        SoundInstanceGetState = 155,
        SoundInstanceSetLoop = 156,
        SoundInstanceGetLoop = 157,
        SoundInstanceSetVolume = 158,
        SoundInstanceGetVolume = 159,
        SoundInstanceSetPitch = 160,
        SoundInstanceGetPitch = 161,
        SoundInstanceSetPan = 162,
        /// <summary>
        /// SoundInstanceGetPan at 163 is the highest member; any value from 164 to 255 fits the
        /// byte but names no node type.
        /// </summary>
        SoundInstanceGetPan = 163,
	}
}
