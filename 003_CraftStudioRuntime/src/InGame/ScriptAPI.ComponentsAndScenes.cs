/*
 * Exposes the runtime's components and scene operations to Lua scripts. SetupComponentsAPI runs
 * Lua snippets that define one class table per component type. It stores each class's New function
 * in LuaComponentNews, keyed by the C# component type, and binds Lua method names to ScriptAPI
 * methods found by name through reflection, picking some bindings by the package's
 * ScriptAPIVersion. SetupLuaGameObject and SetupLuaComponent later call the stored constructors to
 * wrap runtime objects, and the helpers convert Vector3, Quaternion and Ray values to and from Lua
 * tables. The public scene methods read the wrapped object from a table's inner field and dispose
 * the table, then create, find or schedule destruction of game objects in GameInstance's node
 * tree.
 */
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioRuntime.InGame.Components;
using NLua;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectData = CraftStudioCommon.ProjectData;

namespace CraftStudioRuntime.InGame
{
    partial class ScriptAPI
    {
        #region Methods

        /// <summary>
        /// Each region follows the same order. First the class table is defined in Lua, then its
        /// New function is recorded for SetupLuaComponent, and only then are methods registered
        /// under dotted names such as Transform.SetPosition, so those names have a table to land
        /// in.
        /// </summary>
        private void SetupComponentsAPI()
        {
            // Methods are looked up by their string names on the runtime type, so renaming a
            // ScriptAPI method breaks its binding without any compile error.
            Type scriptAPIType = this.GetType();

            #region Transform Script API

            // LookAt turns the object toward v. Yaw comes from atan2 of the x and z offsets of the
            // object from v, pitch is the negated atan2 of the height offset over the horizontal
            // distance, and roll is zero. For pos (0,0,0) and v (1,0,0), diffX is -1 and diffZ is
            // 0, so angleY is -90; with equal heights angleX is 0.
            Lua.DoString( @"Transform = {}
Transform.__index = Transform

function Transform:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, Transform)
end

function Transform:LookAt( v )
    local pos = self:GetPosition()
    
    local diffX = pos.x - v.x
    local diffZ = pos.z - v.z
    local angleY = math.deg( math.atan2( diffX, diffZ ) )
    
    local planeDistance = math.sqrt( math.pow( diffX, 2 ) + math.pow( diffZ, 2 ) )
    local angleX = -math.deg( math.atan2( pos.y - v.y, planeDistance ) )
    
    self:SetEulerAngles( Vector3:New( angleX, angleY, 0 ) )
end
" );

            // New is declared with a colon, so its first parameter is self. SetupLuaComponent
            // calls it with null first, which fills self and leaves inner and gameObject as the
            // next two arguments.
            LuaComponentNews[typeof( Components.Transform )] = Lua.GetFunction( "Transform.New" );

            // Packages with ScriptAPIVersion 0 bind the setters and movement functions to the
            // methods ending in XYZ, while version 1 and above use the plain names.
            var xyz = GameInstance.Game.GamePackage.ScriptAPIVersion < 1 ? "XYZ" : "";
            // True for versions 0 and 1, where Rotate and RotateLocal go to the Euler-angle
            // methods: version 0 gets TransformRotateEulerAnglesXYZ and version 1 gets
            // TransformRotateEulerAngles. From version 2 on, the Euler-angle variants get their
            // own Lua names and Rotate binds to TransformRotate.
            var useV2RotationFuncs = GameInstance.Game.GamePackage.ScriptAPIVersion < 2;
            Lua.RegisterFunction( "Transform.SetPosition", this, scriptAPIType.GetMethod( "TransformSetPosition" + xyz ) );
            Lua.RegisterFunction( "Transform.SetLocalPosition", this, scriptAPIType.GetMethod( "TransformSetLocalPosition" + xyz ) );
            Lua.RegisterFunction( "Transform.SetEulerAngles", this, scriptAPIType.GetMethod( "TransformSetEulerAngles" + xyz ) );
            Lua.RegisterFunction( "Transform.SetLocalEulerAngles", this, scriptAPIType.GetMethod( "TransformSetLocalEulerAngles" + xyz ) );
            // Orientation setters have no XYZ variant, so they bind to the same method at every
            // version.
            Lua.RegisterFunction( "Transform.SetOrientation", this, scriptAPIType.GetMethod( "TransformSetOrientation" ) );
            Lua.RegisterFunction( "Transform.SetLocalOrientation", this, scriptAPIType.GetMethod( "TransformSetLocalOrientation" ) );
            Lua.RegisterFunction( "Transform.SetLocalScale", this, scriptAPIType.GetMethod( "TransformSetLocalScale" + xyz ) );

            // Getters take no suffix and bind to one method regardless of version.
            Lua.RegisterFunction( "Transform.GetPosition", this, scriptAPIType.GetMethod( "TransformGetPosition" ) );
            Lua.RegisterFunction( "Transform.GetLocalPosition", this, scriptAPIType.GetMethod( "TransformGetLocalPosition" ) );
            Lua.RegisterFunction( "Transform.GetEulerAngles", this, scriptAPIType.GetMethod( "TransformGetEulerAngles" ) );
            Lua.RegisterFunction( "Transform.GetLocalEulerAngles", this, scriptAPIType.GetMethod( "TransformGetLocalEulerAngles" ) );
            Lua.RegisterFunction( "Transform.GetOrientation", this, scriptAPIType.GetMethod( "TransformGetOrientation" ) );
            Lua.RegisterFunction( "Transform.GetLocalOrientation", this, scriptAPIType.GetMethod( "TransformGetLocalOrientation" ) );
            Lua.RegisterFunction( "Transform.GetLocalScale", this, scriptAPIType.GetMethod( "TransformGetLocalScale" ) );

            Lua.RegisterFunction( "Transform.Move", this, scriptAPIType.GetMethod( "TransformMove" + xyz ) );
            Lua.RegisterFunction( "Transform.MoveLocal", this, scriptAPIType.GetMethod( "TransformMoveLocal" + xyz ) );
            Lua.RegisterFunction( "Transform.MoveOriented", this, scriptAPIType.GetMethod( "TransformMoveOriented" + xyz ) );

            if ( useV2RotationFuncs )
            {
                Lua.RegisterFunction( "Transform.Rotate", this, scriptAPIType.GetMethod( "TransformRotateEulerAngles" + xyz ) );
                Lua.RegisterFunction( "Transform.RotateLocal", this, scriptAPIType.GetMethod( "TransformRotateLocalEulerAngles" + xyz ) );
            }
            else
            {
                // xyz is always empty here, because this branch runs only for version 2 and above.
                Lua.RegisterFunction( "Transform.RotateEulerAngles", this, scriptAPIType.GetMethod( "TransformRotateEulerAngles" ) );
                Lua.RegisterFunction( "Transform.RotateLocalEulerAngles", this, scriptAPIType.GetMethod( "TransformRotateLocalEulerAngles" ) );
                Lua.RegisterFunction( "Transform.Rotate", this, scriptAPIType.GetMethod( "TransformRotate" ) );
                Lua.RegisterFunction( "Transform.RotateLocal", this, scriptAPIType.GetMethod( "TransformRotateLocal" ) );
            }

            #endregion

            #region Camera Script API

            Lua.DoString( @"Camera = {}
Camera.__index = Camera

function Camera:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, Camera)
end

" );

            LuaComponentNews[typeof( Components.Camera )] = Lua.GetFunction( "Camera.New" );

            Lua.RegisterFunction( "Camera.SetProjectionMode", this, scriptAPIType.GetMethod( "CameraSetProjectionMode" ) );
            Lua.RegisterFunction( "Camera.SetFOV", this, scriptAPIType.GetMethod( "CameraSetFOV" ) );
            Lua.RegisterFunction( "Camera.SetOrthographicScale", this, scriptAPIType.GetMethod( "CameraSetOrthographicScale" ) );
            Lua.RegisterFunction( "Camera.SetRenderViewportPosition", this, scriptAPIType.GetMethod( "CameraSetRenderViewportPosition" ) );
            Lua.RegisterFunction( "Camera.SetRenderViewportSize", this, scriptAPIType.GetMethod( "CameraSetRenderViewportSize" ) );

            Lua.RegisterFunction( "Camera.GetProjectionMode", this, scriptAPIType.GetMethod( "CameraGetProjectionMode" ) );
            Lua.RegisterFunction( "Camera.GetFOV", this, scriptAPIType.GetMethod( "CameraGetFOV" ) );
            Lua.RegisterFunction( "Camera.GetOrthographicScale", this, scriptAPIType.GetMethod( "CameraGetOrthographicScale" ) );
            Lua.RegisterFunction( "Camera.GetRenderViewportPosition", this, scriptAPIType.GetMethod( "CameraGetRenderViewportPosition" ) );
            Lua.RegisterFunction( "Camera.GetRenderViewportSize", this, scriptAPIType.GetMethod( "CameraGetRenderViewportSize" ) );

            Lua.RegisterFunction( "Camera.CreateRay", this, scriptAPIType.GetMethod( "CameraCreateRay" ) );
            Lua.RegisterFunction( "Camera.Project", this, scriptAPIType.GetMethod( "CameraProject" ) );

            // The table is created before its fields are assigned through dotted paths. Scripts
            // read these entries to get the C# enum values that the projection mode functions work
            // with.
            Lua.NewTable( "Camera.ProjectionMode" );
            Lua["Camera.ProjectionMode.Perspective"] = CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode.Perspective;
            Lua["Camera.ProjectionMode.Orthographic"] = CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode.Orthographic;

            #endregion

            #region ModelRenderer Script API

            Lua.DoString( @"ModelRenderer = {}
ModelRenderer.__index = ModelRenderer

function ModelRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, ModelRenderer)
end

" );

            LuaComponentNews[typeof( Components.ModelRenderer )] = Lua.GetFunction( "ModelRenderer.New" );

            Lua.RegisterFunction( "ModelRenderer.SetAnimation", this, scriptAPIType.GetMethod( "ModelRendererSetAnimation" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimation", this, scriptAPIType.GetMethod( "ModelRendererGetAnimation" ) );
            Lua.RegisterFunction( "ModelRenderer.StartAnimationPlayback", this, scriptAPIType.GetMethod( "ModelRendererStartAnimationPlayback" ) );
            Lua.RegisterFunction( "ModelRenderer.StopAnimationPlayback", this, scriptAPIType.GetMethod( "ModelRendererStopAnimationPlayback" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimationTime", this, scriptAPIType.GetMethod( "ModelRendererGetAnimationTime" ) );
            Lua.RegisterFunction( "ModelRenderer.SetAnimationTime", this, scriptAPIType.GetMethod( "ModelRendererSetAnimationTime" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimationDuration", this, scriptAPIType.GetMethod( "ModelRendererGetAnimationDuration" ) );
            Lua.RegisterFunction( "ModelRenderer.IsAnimationPlaying", this, scriptAPIType.GetMethod( "ModelRendererIsAnimationPlaying" ) );
            Lua.RegisterFunction( "ModelRenderer.GetOpacity", this, scriptAPIType.GetMethod( "ModelRendererGetOpacity" ) );
            Lua.RegisterFunction( "ModelRenderer.SetOpacity", this, scriptAPIType.GetMethod( "ModelRendererSetOpacity" ) );
            Lua.RegisterFunction( "ModelRenderer.GetModel", this, scriptAPIType.GetMethod( "ModelRendererGetModel" ) );
            Lua.RegisterFunction( "ModelRenderer.SetModel", this, scriptAPIType.GetMethod( "ModelRendererSetModel" ) );
            Lua.RegisterFunction( "ModelRenderer.GetBlockTransform", this, scriptAPIType.GetMethod( "ModelRendererGetBlockTransform" ) );

            #endregion

            #region MapRenderer Script API

            Lua.DoString( @"MapRenderer = {}
MapRenderer.__index = MapRenderer

function MapRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, MapRenderer)
end

" );

            LuaComponentNews[typeof( Components.MapRenderer )] = Lua.GetFunction( "MapRenderer.New" );

            Lua.RegisterFunction( "MapRenderer.GetOpacity", this, scriptAPIType.GetMethod( "MapRendererGetOpacity" ) );
            Lua.RegisterFunction( "MapRenderer.SetOpacity", this, scriptAPIType.GetMethod( "MapRendererSetOpacity" ) );
            Lua.RegisterFunction( "MapRenderer.GetMap", this, scriptAPIType.GetMethod( "MapRendererGetMap" ) );
            Lua.RegisterFunction( "MapRenderer.SetMap", this, scriptAPIType.GetMethod( "MapRendererSetMap" ) );
            Lua.RegisterFunction( "MapRenderer.GetTileSet", this, scriptAPIType.GetMethod( "MapRendererGetTileSet" ) );
            Lua.RegisterFunction( "MapRenderer.SetTileSet", this, scriptAPIType.GetMethod( "MapRendererSetTileSet" ) );
            Lua.RegisterFunction( "MapRenderer.GetChunkRenderDistance", this, scriptAPIType.GetMethod( "MapRendererGetChunkRenderDistance" ) );
            Lua.RegisterFunction( "MapRenderer.SetChunkRenderDistance", this, scriptAPIType.GetMethod( "MapRendererSetChunkRenderDistance" ) );

            #endregion

            #region TextRenderer Script API

            Lua.DoString( @"TextRenderer = {}
TextRenderer.__index = TextRenderer

function TextRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, TextRenderer)
end

" );

            LuaComponentNews[typeof( Components.TextRenderer )] = Lua.GetFunction( "TextRenderer.New" );

            Lua.RegisterFunction( "TextRenderer.GetFont", this, scriptAPIType.GetMethod( "TextRendererGetFont" ) );
            Lua.RegisterFunction( "TextRenderer.SetFont", this, scriptAPIType.GetMethod( "TextRendererSetFont" ) );
            Lua.RegisterFunction( "TextRenderer.GetText", this, scriptAPIType.GetMethod( "TextRendererGetText" ) );
            Lua.RegisterFunction( "TextRenderer.SetText", this, scriptAPIType.GetMethod( "TextRendererSetText" ) );
            Lua.RegisterFunction( "TextRenderer.GetAlignment", this, scriptAPIType.GetMethod( "TextRendererGetAlignment" ) );
            Lua.RegisterFunction( "TextRenderer.SetAlignment", this, scriptAPIType.GetMethod( "TextRendererSetAlignment" ) );
            Lua.RegisterFunction( "TextRenderer.GetOpacity", this, scriptAPIType.GetMethod( "TextRendererGetOpacity" ) );
            Lua.RegisterFunction( "TextRenderer.SetOpacity", this, scriptAPIType.GetMethod( "TextRendererSetOpacity" ) );
            Lua.RegisterFunction( "TextRenderer.GetTextWidth", this, scriptAPIType.GetMethod( "TextRendererGetTextWidth" ) );

            // As with the camera projection modes, the table must exist before the dotted
            // assignments, and each entry holds a C# TextAlignment value.
            Lua.NewTable( "TextRenderer.Alignment" );
            Lua["TextRenderer.Alignment.Left"] = CraftStudioCommon.TextAlignment.Left;
            Lua["TextRenderer.Alignment.Center"] = CraftStudioCommon.TextAlignment.Center;
            Lua["TextRenderer.Alignment.Right"] = CraftStudioCommon.TextAlignment.Right;

            #endregion

            #region ScriptedBehavior Script API

            // Unlike the other classes, New takes the instance's metatable from its third argument
            // instead of the ScriptedBehavior table, so the instance dispatches methods to
            // whatever behavior table the caller supplies.
            Lua.DoString( @"ScriptedBehavior = {}
ScriptedBehavior.__index = ScriptedBehavior

function ScriptedBehavior:New(inner, gameObject, behavior)
    return setmetatable({ inner = inner, gameObject = gameObject }, behavior)
end

" );

            LuaComponentNews[typeof( Components.ScriptedBehavior )] = Lua.GetFunction( "ScriptedBehavior.New" );

            #endregion

            #region Physics Script API

            Lua.DoString( @"Physics = {}
Physics.__index = Physics

function Physics:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, Physics)
end

" );

            LuaComponentNews[typeof( Components.Physics )] = Lua.GetFunction( "Physics.New" );

            Lua.RegisterFunction( "Physics.SetBodyType", this, scriptAPIType.GetMethod( "PhysicsSetBodyType" ) );

            // Body type constants are exposed the same way as the other enum tables, so scripts
            // pass these entries to SetBodyType rather than raw numbers.
            Lua.NewTable( "Physics.BodyType" );
            Lua["Physics.BodyType.Dynamic"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Dynamic;
            Lua["Physics.BodyType.Static"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Static;
            Lua["Physics.BodyType.Kinematic"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Kinematic;

            Lua.RegisterFunction( "Physics.SetMass", this, scriptAPIType.GetMethod( "PhysicsSetMass" ) );
            Lua.RegisterFunction( "Physics.GetMass", this, scriptAPIType.GetMethod( "PhysicsGetMass" ) );

            Lua.RegisterFunction( "Physics.SetFreezePosition", this, scriptAPIType.GetMethod( "PhysicsSetFreezePosition" ) );
            Lua.RegisterFunction( "Physics.SetFreezeRotation", this, scriptAPIType.GetMethod( "PhysicsSetFreezeRotation" ) );

            Lua.RegisterFunction( "Physics.SetupAsBox", this, scriptAPIType.GetMethod( "PhysicsSetupAsBox" ) );
            Lua.RegisterFunction( "Physics.SetupAsSphere", this, scriptAPIType.GetMethod( "PhysicsSetupAsSphere" ) );
            Lua.RegisterFunction( "Physics.SetupAsCapsule", this, scriptAPIType.GetMethod( "PhysicsSetupAsCapsule" ) );
            Lua.RegisterFunction( "Physics.SetupAsMap", this, scriptAPIType.GetMethod( "PhysicsSetupAsMap" ) );

            // Teleport and WarpPosition are two Lua names for the same PhysicsWarpPosition method.
            Lua.RegisterFunction( "Physics.Teleport", this, scriptAPIType.GetMethod( "PhysicsWarpPosition" ) );
            Lua.RegisterFunction( "Physics.WarpPosition", this, scriptAPIType.GetMethod( "PhysicsWarpPosition" ) );
            Lua.RegisterFunction( "Physics.OffsetPosition", this, scriptAPIType.GetMethod( "PhysicsOffsetPosition" ) );
            Lua.RegisterFunction( "Physics.OffsetPositionOriented", this, scriptAPIType.GetMethod( "PhysicsOffsetPositionOriented" ) );
            Lua.RegisterFunction( "Physics.WarpEulerAngles", this, scriptAPIType.GetMethod( "PhysicsWarpEulerAngles" ) );
            Lua.RegisterFunction( "Physics.WarpOrientation", this, scriptAPIType.GetMethod( "PhysicsWarpOrientation" ) );
            Lua.RegisterFunction( "Physics.OffsetEulerAngles", this, scriptAPIType.GetMethod( "PhysicsOffsetEulerAngles" ) );
            Lua.RegisterFunction( "Physics.OffsetOrientation", this, scriptAPIType.GetMethod( "PhysicsOffsetOrientation" ) );

            Lua.RegisterFunction( "Physics.GetLinearVelocity", this, scriptAPIType.GetMethod( "PhysicsGetLinearVelocity" ) );
            Lua.RegisterFunction( "Physics.SetLinearVelocity", this, scriptAPIType.GetMethod( "PhysicsSetLinearVelocity" ) );
            Lua.RegisterFunction( "Physics.GetAngularVelocity", this, scriptAPIType.GetMethod( "PhysicsGetAngularVelocity" ) );
            Lua.RegisterFunction( "Physics.SetAngularVelocity", this, scriptAPIType.GetMethod( "PhysicsSetAngularVelocity" ) );
            
            Lua.RegisterFunction( "Physics.ApplyForce", this, scriptAPIType.GetMethod( "PhysicsApplyForce" ) );
            Lua.RegisterFunction( "Physics.ApplyImpulse", this, scriptAPIType.GetMethod( "PhysicsApplyImpulse" ) );
            Lua.RegisterFunction( "Physics.ApplyTorque", this, scriptAPIType.GetMethod( "PhysicsApplyTorque" ) );
            Lua.RegisterFunction( "Physics.ApplyTorqueImpulse", this, scriptAPIType.GetMethod( "PhysicsApplyTorqueImpulse" ) );

            Lua.RegisterFunction( "Physics.GetFriction", this, scriptAPIType.GetMethod( "PhysicsGetFriction" ) );
            Lua.RegisterFunction( "Physics.SetFriction", this, scriptAPIType.GetMethod( "PhysicsSetFriction" ) );
            Lua.RegisterFunction( "Physics.GetAnisotropicFriction", this, scriptAPIType.GetMethod( "PhysicsGetAnisotropicFriction" ) );
            Lua.RegisterFunction( "Physics.SetAnisotropicFriction", this, scriptAPIType.GetMethod( "PhysicsSetAnisotropicFriction" ) );

            Lua.RegisterFunction( "Physics.CreateHingeJoint", this, scriptAPIType.GetMethod( "PhysicsCreateHingeJoint" ) );

            #endregion

            #region NetworkSync Script API

            // NetworkSync uses the same class pattern as the other components, with plain inner
            // and gameObject fields.
            Lua.DoString( @"NetworkSync = {}
NetworkSync.__index = NetworkSync

function NetworkSync:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, NetworkSync)
end

" );

            LuaComponentNews[typeof( Components.NetworkSync )] = Lua.GetFunction( "NetworkSync.New" );

            Lua.RegisterFunction( "NetworkSync.Setup", this, scriptAPIType.GetMethod( "NetworkSyncSetup" ) );
            Lua.RegisterFunction( "NetworkSync.SendMessageToServer", this, scriptAPIType.GetMethod( "NetworkSyncSendMessageToServer" ) );
            Lua.RegisterFunction( "NetworkSync.SendMessageToPlayers", this, scriptAPIType.GetMethod( "NetworkSyncSendMessageToPlayers" ) );

            #endregion
        }

        /// <summary>
        /// Calls the Lua game object constructor held in mLuaGameObjectNew with a null self and the
        /// object, then returns its first result. The as cast yields null if that result is not a
        /// table.
        /// </summary>
        internal LuaTable SetupLuaGameObject( GameObject _obj )
        {
            return mLuaGameObjectNew.Call( null, _obj )[0] as LuaTable;
        }

        internal LuaTable SetupLuaComponent( Components.Component _component )
        {
            // The constructor is looked up by the component's exact runtime type, so a type absent
            // from LuaComponentNews throws KeyNotFoundException. Whatever the owner's LuaSelf
            // holds at this call becomes the table's gameObject field.
            return LuaComponentNews[_component.GetType()].Call( null, _component, _component.GameObject.LuaSelf )[0] as LuaTable;
        }

        internal Vector3 UnpackLuaVector3( LuaTable _vLua )
        {
            // Lua numbers come back as double, or as long for integers, so each is converted
            // before narrowing to float. A missing or non-numeric field throws.
            Vector3 v = new Vector3( (float)( Convert.ToDouble( _vLua["x"] ) ), (float)( Convert.ToDouble( _vLua["y"] ) ), (float)( Convert.ToDouble( _vLua["z"] ) ) );
            // Disposing consumes the caller's reference, so the table must not be used from C#
            // after this call.
            _vLua.Dispose();
            return v;
        }

        /// <summary>
        /// Builds the table through the Lua Vector3 constructor held in mLuaVector3New, passing the
        /// three components as separate numbers and taking the first return value.
        /// </summary>
        internal LuaTable CreateLuaVector3( Vector3 _v, bool _bIsOrphaned = true )
        {
            LuaTable vLua = (LuaTable)mLuaVector3New.Call( null, _v.X, _v.Y, _v.Z )[0];
            // _bIsOrphaned tells whether the returned table is handed off to Lua with no C#
            // reference kept. Callers that keep and dispose the table themselves pass false. NLua
            // frees the reference when the table is disposed or collected either way.
            return vLua;
        }

        internal Quaternion UnpackLuaQuaternion( LuaTable _qLua )
        {
            Quaternion q = new Quaternion( (float)( Convert.ToDouble( _qLua["x"] ) ), (float)( Convert.ToDouble( _qLua["y"] ) ), (float)( Convert.ToDouble( _qLua["z"] ) ), (float)( Convert.ToDouble( _qLua["w"] ) ) );
            // As with vectors, the input table is disposed here, so callers hand over their
            // reference.
            _qLua.Dispose();
            return q;
        }

        /// <summary>
        /// Mirrors CreateLuaVector3, passing the four quaternion components in X, Y, Z, W order to
        /// the Lua constructor.
        /// </summary>
        internal LuaTable CreateLuaQuaternion( Quaternion _q, bool _bIsOrphaned = true )
        {
            LuaTable qLua = (LuaTable)mLuaQuaternionNew.Call( null, _q.X, _q.Y, _q.Z, _q.W )[0];
            return qLua;
        }

        internal LuaTable CreateLuaRay( Ray _r, bool _bIsOrphaned = true )
        {
            // Both argument vectors are built with _bIsOrphaned false because this method disposes
            // them itself once the ray constructor has returned.
            LuaTable pos = CreateLuaVector3( _r.Position, false );
            LuaTable dir = CreateLuaVector3( _r.Direction, false );

            LuaTable rLua = (LuaTable)mLuaRayNew.Call( null, pos, dir )[0];

            // Only the C# handles to the two argument tables are released here; the returned ray
            // table is handed to the caller.
            pos.Dispose();
            dir.Dispose();

            return rLua;
        }

        #endregion

        #region C# API

        /// <summary>
        /// Only records the scene id; the actual switch happens wherever SceneIdToLoad is read, not
        /// during this call. The cast throws if inner is not a Scene.
        /// </summary>
        public void LoadScene( LuaTable _sceneToLoad )
        {
            Scene scene = (Scene)( _sceneToLoad["inner"] );
            _sceneToLoad.Dispose();
            SceneIdToLoad = scene.Id;
        }

        public LuaTable AppendScene( LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            Scene scene = (Scene)( _sceneToInstantiate["inner"] );
            _sceneToInstantiate.Dispose();

            // ushort.MaxValue stands for having no parent, so with no _parentGameObject the
            // scene's roots become roots of the game tree.
            ushort parentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                parentNodeId = ( (GameObject)( _parentGameObject["inner"] ) ).NodeId;
                _parentGameObject.Dispose();
            }

            Dictionary<ushort, ushort> nodeMappings = new Dictionary<ushort, ushort>();
            List<GameObject> lNewGameObjects = new List<GameObject>();
            // Scene root nodes carry ushort.MaxValue as their parent id, and this seed entry maps
            // them onto parentNodeId. Each visited node then adds its own scene-to-game id pair
            // for its children to find.
            nodeMappings[ushort.MaxValue] = parentNodeId;

            scene.NodeTree.Walk( n =>
            {
                // the parent has already been added to nodeMappings
                ushort parentId = nodeMappings[n.ParentNodeId];

                // Each copy gets a fresh id from the game's node tree, so the same scene can be
                // appended repeatedly without id clashes with earlier copies.
                GameObject newGameObject = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), parentId, n.Name );
                nodeMappings[n.NodeId] = newGameObject.NodeId;

                foreach ( var c in n.AllComponents )
                {
                    // Components are built from the scene's component definitions and queued for
                    // their start step rather than started now.
                    Components.Component newC = Components.Component.Create( newGameObject, c );
                    newGameObject.AddComponent( newC );

                    GameInstance.MarkComponentToBeStarted( newC );
                }
                // The node joins the game tree only after all its components are attached.
                GameInstance.NodeTree.AddNode( newGameObject );

                lNewGameObjects.Add( newGameObject );
            } );

            // Awake runs only after the whole subtree is in the node tree, so an object's Awake
            // can already see every other object created by this call.
            foreach ( GameObject o in lNewGameObjects )
            {
                o.Awake();
            }

            // With exactly one root, the first created object is that root, because the walk
            // reaches parents before children. With several roots, or none, there is no single
            // object to return, so scripts get nil.
            if ( scene.NodeTree.RootNodes.Count == 1 )
            {
                return lNewGameObjects[0].LuaSelf;
            }

            return null;
        }

        /// <summary>
        /// Unlike AppendScene, the scene is wrapped in a new game object named _strName with a
        /// default Transform, so there is always one object to return even when the scene has
        /// several roots.
        /// </summary>
        public LuaTable Instantiate( string _strName, LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            Scene scene = (Scene)( _sceneToInstantiate["inner"] );
            _sceneToInstantiate.Dispose();

            ushort parentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                parentNodeId = ( (GameObject)( _parentGameObject["inner"] ) ).NodeId;
                _parentGameObject.Dispose();
            }
            
            GameObject parentObj = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), parentNodeId, _strName );
            parentObj.AddComponent( new Components.Transform( parentObj, new CraftStudioCommon.ProjectData.Components.Transform() ) );
            GameInstance.NodeTree.AddNode( parentObj );

            Dictionary<ushort, ushort> nodeMappings = new Dictionary<ushort, ushort>();
            List<GameObject> lNewGameObjects = new List<GameObject>();
            // Scene roots are mapped onto the wrapper instead of the caller's parent, and the
            // wrapper itself sits under parentNodeId.
            nodeMappings[ushort.MaxValue] = parentObj.NodeId;
            // The wrapper is listed first, so it is awakened before any of the scene's objects.
            lNewGameObjects.Add( parentObj );

            scene.NodeTree.Walk( n =>
            {
                // the parent has already been added to nodeMappings
                ushort parentId = nodeMappings[n.ParentNodeId];

                GameObject newGameObject = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), parentId, n.Name );
                nodeMappings[n.NodeId] = newGameObject.NodeId;

                foreach ( var c in n.AllComponents )
                {
                    Components.Component newC = Components.Component.Create( newGameObject, c );
                    newGameObject.AddComponent( newC );

                    GameInstance.MarkComponentToBeStarted( newC );
                }
                GameInstance.NodeTree.AddNode( newGameObject );

                lNewGameObjects.Add( newGameObject );
            } );

            foreach ( GameObject o in lNewGameObjects )
            {
                o.Awake();
            }

            return parentObj.LuaSelf;
        }

        /// <summary>
        /// Dispatches on the type of the wrapped inner object. Game objects and components are only
        /// marked for destruction by GameInstance, while assets are dropped from LuaAssets at once.
        /// An inner value of any other type is ignored.
        /// </summary>
        public void Destroy( LuaTable _obj )
        {
            if ( _obj == null )
            {
                throw new CraftStudioRuntimeException( "CraftStudio.Destroy called on nil" );
            }

            // inner is read before the table is disposed, since the handle cannot be used after
            // disposal.
            object inner = _obj["inner"];
            _obj.Dispose();

            GameObject gameObject = inner as GameObject;
            if ( gameObject != null )
            {
                GameInstance.MarkGameObjectForDestruction( gameObject );
            }
            else
            {
                Components.Component component = inner as Components.Component;
                if ( component != null )
                {
                    // Transform components are refused with an exception before anything is
                    // marked.
                    if ( component is Components.Transform )
                    {
                        throw new CraftStudioRuntimeException( "Cannot destroy component of type Transform" );
                    }

                    GameInstance.MarkComponentForDestruction( component );
                }
                else
                {
                    Asset asset = inner as Asset;
                    if ( asset != null )
                    {
                        // Assets whose id is in the game package cannot be removed; only ids
                        // absent from the package reach LuaAssets.Remove.
                        if ( GameInstance.Game.GamePackage.Assets.ContainsKey( asset.Id ) )
                        {
                            throw new CraftStudioRuntimeException( "Cannot destroy asset from package. Only dynamically-loaded assets can be destroyed" );
                        }

                        LuaAssets.Remove( asset.Id );
                    }
                }
            }
        }

        /// <summary>
        /// Builds an empty object with a default Transform under the optional parent. Unlike
        /// Instantiate's wrapper, its Transform is queued to start here and Awake runs immediately,
        /// so the object is fully set up when the table is returned.
        /// </summary>
        public LuaTable CreateGameObject( string _strName, LuaTable _parentGameObject = null )
        {
            ushort parentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                parentNodeId = ( (GameObject)( _parentGameObject["inner"] ) ).NodeId;
                _parentGameObject.Dispose();
            }

            GameObject parentObj = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), parentNodeId, _strName );
            Components.Transform transform = new Components.Transform( parentObj, new CraftStudioCommon.ProjectData.Components.Transform() );
            parentObj.AddComponent( transform );
            GameInstance.MarkComponentToBeStarted( transform );
            GameInstance.NodeTree.AddNode( parentObj );
            parentObj.Awake();

            return parentObj.LuaSelf;
        }

        public LuaTable FindGameObject( string _strName )
        {
            // Scans every node for an exact, case-sensitive name match. When several objects share
            // the name, the one returned depends on the dictionary's enumeration order.
            GameObject obj = GameInstance.NodeTree.NodesById.Values.FirstOrDefault( ( GameObject _obj ) => { return _obj.Name == _strName; } );
            if ( obj != null )
            {
                return obj.LuaSelf;
            }

            // Scripts receive nil when no object has that name.
            return null;
        }

        #endregion
        
    }
}
