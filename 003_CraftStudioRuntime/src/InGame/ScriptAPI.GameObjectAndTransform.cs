/*
 * Exposes game objects, transforms and cameras to Lua scripts. Each method receives the Lua
 * wrapper table of a host object, reads the object from its "inner" key, disposes the wrapper, and
 * then acts on the object or on the game's node tree (root list, parent ids, children lists).
 * Results go back to Lua as the objects' own LuaSelf tables, or as new vector, quaternion or array
 * tables. New components are added, then awakened at once, then queued on the game instance so
 * their start step runs later. Transform calls come in global and local forms, with angles given
 * in degrees.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CraftStudioCommon.Xna;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;

namespace CraftStudioRuntime.InGame
{
    partial class ScriptAPI
    {
        /// <summary>
        /// Builds a new component from its type name. For any type other than Transform and
        /// ScriptedBehavior, it maps the enum value to a project data type and calls that type's
        /// parameterless constructor. It then maps the project type to a runtime type and calls
        /// that type's (GameObject, project type) constructor, so both maps must hold an entry and
        /// the runtime type must have that constructor.
        /// </summary>
        public NLua.LuaTable GameObjectCreateComponent(NLua.LuaTable _self, string _strTypeName)
        {
            GameObject parent = _self["inner"] as GameObject; 
            // The wrapper is disposed as soon as the object is read from it; every method below
            // does the same with each table it receives.
            _self.Dispose();

            GameObjectComponentType iComponentType;
            // Enum.TryParse is case-sensitive here, so "camera" fails where "Camera" parses; a
            // numeric string such as "2" also parses as the matching value.
            if (Enum.TryParse<GameObjectComponentType>(_strTypeName, out iComponentType) == false)
            {
                throw new CraftStudioRuntimeException("Invalid component type name");
            }

            switch (iComponentType)
            {
                case GameObjectComponentType.Transform:
                    // Each game object already owns exactly one Transform, so a second one is
                    // refused rather than created.
                    throw new CraftStudioRuntimeException("A GameObject can only have one Transform component");

                case GameObjectComponentType.ScriptedBehavior:
                    throw new CraftStudioRuntimeException("CreateComponent cannot be used for scripts, use CreateScriptedBehavior");

                default:
                    Type pComponentProjectType = Component.ComponentTypeMap[iComponentType];

                    CraftStudioCommon.ProjectData.Components.Component cpComponent = (CraftStudioCommon.ProjectData.Components.Component)pComponentProjectType.GetConstructor(new Type[0]).Invoke(null);
                    Type pComponentRuntimeType = InGame.Components.Component.Instances[pComponentProjectType];
                    InGame.Components.Component cpRuntimeComponent = (InGame.Components.Component)pComponentRuntimeType.GetConstructor(new Type[] { typeof(GameObject), pComponentProjectType }).Invoke(new object[] { parent, cpComponent } );

                    parent.AddComponent(cpRuntimeComponent);
                    // Awake runs now, before this call returns to Lua; the start step is only
                    // queued and runs later, so the caller can set fields on the returned table
                    // before it runs.
                    cpRuntimeComponent.Awake();
                    this.GameInstance.MarkComponentToBeStarted(cpRuntimeComponent);
                    return cpRuntimeComponent.LuaSelf;
            }
        }
        /// <summary>
        /// Attaches a new scripted behaviour for the script held in the "inner" key of _script.
        /// Each entry in _propertyValues whose key is a string is written onto the new behaviour's
        /// Lua table before Awake runs, so Awake already sees those values. The returned table is
        /// the behaviour's own LuaSelf.
        /// </summary>
        public NLua.LuaTable GameObjectCreateScriptedBehavior(NLua.LuaTable _self, NLua.LuaTable _script, NLua.LuaTable _propertyValues = null)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            Script cpScript = _script["inner"] as CraftStudioCommon.ProjectData.Script; 
            _script.Dispose();

            CraftStudioCommon.ProjectData.Components.ScriptedBehavior cpScriptedBehavior = new CraftStudioCommon.ProjectData.Components.ScriptedBehavior();
            // Only the script id is stored; the behaviour finds its script through this id.
            cpScriptedBehavior.ScriptId = cpScript.Id;
            InGame.Components.Component cpComponent = new InGame.Components.ScriptedBehavior(parent, cpScriptedBehavior);
            
            // The component is added before the properties are copied and before Awake, so code
            // that runs in Awake can already find it through GetScriptedBehavior.
            parent.AddComponent(cpComponent);
            
            // copying properties to the newly created script
            if (_propertyValues != null)
            {
                foreach (KeyValuePair<object, object> kvpEntry in _propertyValues)
                {
                    string strKey = kvpEntry.Key as string; // can also be int for array-like tables
                    // Integer keys, such as those of the list part of a table like {1, 2, x = 3},
                    // are skipped; here only x is copied.
                    if (strKey != null)
                    {
                        cpComponent.LuaSelf[strKey] = kvpEntry.Value;
                    }
                }
                // The property table is disposed only after every entry has been read, and only
                // when one was given.
                _propertyValues.Dispose();
            }
            
            cpComponent.Awake();
            this.GameInstance.MarkComponentToBeStarted(cpComponent);
            return cpComponent.LuaSelf;
        }
        /// <summary>
        /// Returns the first component whose type name matches, in the order
        /// GetComponentsByTypeName returns them, or nil to Lua when there is none.
        /// </summary>
        public NLua.LuaTable GameObjectGetComponent(NLua.LuaTable _self, string _strTypeName)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            IList<InGame.Components.Component> cpComponents = parent.GetComponentsByTypeName(_strTypeName);

            if (cpComponents.Count > 0)
            {
                return cpComponents[0].LuaSelf;
            }
            return null;
        }

        /// <summary>
        /// Finds the first scripted behaviour on the object whose script id equals the given
        /// script's id. If several behaviours use the same script, only the first one is returned.
        /// </summary>
        public NLua.LuaTable GameObjectGetScriptedBehavior(NLua.LuaTable _self, NLua.LuaTable _script)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            Script cpScript = _script["inner"] as CraftStudioCommon.ProjectData.Script; 
            _script.Dispose();

            foreach (InGame.Components.Component cpComponent in parent.GetComponents(typeof(InGame.Components.ScriptedBehavior)))
            {
                InGame.Components.ScriptedBehavior cpScriptedBehavior = cpComponent as InGame.Components.ScriptedBehavior;
                if (cpScriptedBehavior.ScriptId == cpScript.Id)
                {
                    return (cpComponent.LuaSelf);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Like GameObjectGetScriptedBehavior, but compares the full asset name stored for each
        /// behaviour's script id with the given string. The comparison is exact and case-sensitive,
        /// so the name must be written in full as it is stored.
        /// </summary>
        public NLua.LuaTable GameObjectGetScriptedBehaviorByScriptName(NLua.LuaTable _self, string _strScriptName)
        {
            GameObject parent = _self["inner"] as GameObject;
            _self.Dispose();
            
            foreach (InGame.Components.Component cpComponent in parent.GetComponents(typeof(InGame.Components.ScriptedBehavior)))
            {
                InGame.Components.ScriptedBehavior cpScriptedBehavior = cpComponent as InGame.Components.ScriptedBehavior;
                if (this.GameInstance.Game.GamePackage.AssetFQNames[cpScriptedBehavior.ScriptId] == _strScriptName)
                {
                    return (cpComponent.LuaSelf);
                }
            }
            return null;
        }

        /// <summary>
        /// Moves an object to a new parent, or to the root list when _newParent is nil. With
        /// _bKeepLocal false, the world pose is kept. For example, an object at local (3,0,0) under
        /// a parent at (2,0,0) sits at world (5,0,0); moved to the root, its local position becomes
        /// (5,0,0). With _bKeepLocal true, its local values stay (3,0,0), so it moves in the world.
        /// </summary>
        public void GameObjectSetParent(NLua.LuaTable _self, NLua.LuaTable _newParent, bool _bKeepLocal = false)
        {
            GameObject gameObject = _self["inner"] as GameObject; 
            _self.Dispose();

            GameObject pNewParentGameObject = null;
            if (_newParent != null)
            {
                pNewParentGameObject = _newParent["inner"] as GameObject;
                _newParent.Dispose();
            }

            // Both destruction checks run before the tree is changed, so a throw leaves the object
            // where it was.
            if (gameObject.PendingForDestruction)
            {
                throw new CraftStudioRuntimeException("Can't reparent an object that is about to be destroyed");
            }
            if ((pNewParentGameObject != null) && (pNewParentGameObject.PendingForDestruction))
            {
                throw new CraftStudioRuntimeException("Can't reparent to an object that is about to be destroyed");
            }

            Matrix oldMatrix = Matrix.Identity;
            if (_bKeepLocal == false)
            {
                // The world matrix has to be taken here, under the old parent, because once the
                // parent has changed the same local values give a different world pose.
                oldMatrix = gameObject.Transform.ComputeGlobalMatrix();
            }

            // update parent
            if (gameObject.ParentNodeId != ushort.MaxValue)
            {
                GameObject oldParentGameObject = this.GameInstance.NodeTree.NodesById[gameObject.ParentNodeId] as GameObject;

                oldParentGameObject.Children.Remove(gameObject);
            }
            else
            {
                this.GameInstance.NodeTree.RootNodes.Remove(gameObject);
            }


            // update new parent
            if (pNewParentGameObject != null)
            {
                gameObject.ParentNodeId = pNewParentGameObject.NodeId;
                
                pNewParentGameObject.Children.Add(gameObject);
            }
            else
            {
                gameObject.ParentNodeId = ushort.MaxValue;
                
                this.GameInstance.NodeTree.RootNodes.Add(gameObject);
            }

            if (_bKeepLocal == false)
            {
                // Turns the saved world matrix back into local values relative to the new parent.
                gameObject.Transform.SetupFromGlobalMatrix(oldMatrix);
            }
        }

        /// <summary>
        /// Returns the parent's Lua table, or nil when the object is at the root.
        /// </summary>
        public NLua.LuaTable GameObjectGetParent(NLua.LuaTable _self)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            if (parent.ParentNodeId == ushort.MaxValue)
            {
                return null;
            }
            return (this.GameInstance.NodeTree.NodesById[parent.ParentNodeId] as GameObject).LuaSelf;
        }
        /// <summary>
        /// Searches only direct children by default; with _bRecursive true, it searches the whole
        /// subtree.
        /// </summary>
        public NLua.LuaTable GameObjectFindChild(NLua.LuaTable _self, string _strName, bool _bRecursive = false)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            GameObject child = GameObjectFindChildRecurse(parent, _strName, _bRecursive);
            
            if (child == null)
            {
                return null;
            }
            return child.LuaSelf;
        }
        /// <summary>
        /// Searches depth first: each child's name is checked, then that child's subtree is
        /// searched before the next sibling is checked. A direct child whose name matches is
        /// returned even if it is pending destruction. A match found deeper is returned only if it
        /// is not pending; otherwise the search goes on with the later siblings.
        /// </summary>
        public GameObject GameObjectFindChildRecurse(GameObject _obj, string _strName, bool _bRecursive = false)
        {
            foreach (GameObject cpChildGameObject in _obj.Children)
            {
                if (cpChildGameObject.Name == _strName)
                {
                    return cpChildGameObject;
                }
                
                if (_bRecursive)
                {
                    GameObject gameObject = GameObjectFindChildRecurse(cpChildGameObject, _strName, true);
                    if ((gameObject != null) && (gameObject.PendingForDestruction == false))
                    {
                        return gameObject;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds a Lua array of the children, indexed from 1, that are not pending destruction.
        /// The index grows only when an entry is stored, so the array has no gaps: with children A,
        /// B (pending), C, it holds 1 = A and 2 = C.
        /// </summary>
        public NLua.LuaTable GameObjectGetChildren(NLua.LuaTable _self)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            NLua.LuaTable cpChildren = Lua.NewTable();
            int luaIndex = 1;
            foreach (GameObject cpChildGameObject in parent.Children)
            {
                if (!cpChildGameObject.PendingForDestruction)
                {
                    cpChildren[luaIndex] = cpChildGameObject.LuaSelf;
                    luaIndex++;
                }
            }
            return (cpChildren);
        }

        /// <summary>
        /// Same as GameObjectGetChildren, but over the root list of the node tree, so it takes no
        /// object.
        /// </summary>
        public NLua.LuaTable GetRootGameObjects()
        {
            NLua.LuaTable cpRootGameObjects = Lua.NewTable();
            int luaIndex = 1;
            foreach (GameObject cpChildGameObject in this.GameInstance.NodeTree.RootNodes)
            {
                if (!cpChildGameObject.PendingForDestruction)
                {
                    cpRootGameObjects[luaIndex] = cpChildGameObject.LuaSelf;
                    luaIndex++;
                }
            }
            return (cpRootGameObjects);
        }
        
        /// <summary>
        /// Calls the function named _strMethodName on each scripted behaviour of the object,
        /// passing the behaviour's own table as self and _args as the only argument. Behaviours
        /// without a value under that name are skipped. _args is shared by every call and is
        /// disposed once, after the last one, so handlers must not keep it.
        /// </summary>
        public void GameObjectSendMessage(NLua.LuaTable _self, string _strMethodName, NLua.LuaTable _args = null)
        {
            GameObject parent = _self["inner"] as GameObject; 
            _self.Dispose();

            // The list is copied because a handler may add behaviours while the loop runs.
            foreach (InGame.Components.Component cpComponent in new List<InGame.Components.Component>(parent.GetComponents(typeof(InGame.Components.ScriptedBehavior))))
            {
                NLua.LuaTable script = (cpComponent as InGame.Components.ScriptedBehavior).LuaSelf;
                NLua.LuaFunction func = (NLua.LuaFunction)script[_strMethodName];
                if(func != null)
                {
                    func.Call(script, _args);
                }
            }
            if (_args != null)
            {
                _args.Dispose();
            }
        }

        /// <summary>
        /// Network form of GameObjectSendMessage. A function is called only if it is registered in
        /// maNetworkMessageHandlers. When the message was sent to the server, only handlers
        /// registered for Any or Server run; otherwise every registered handler runs. Each call
        /// also receives the sender's player id.
        /// </summary>
        public void GameObjectRemoteSendMessage(GameObject _obj, string _strMethodName, NLua.LuaTable _args, uint _uiSenderPlayerId, bool _bSentToServer)
        {
            // As in GameObjectSendMessage, the component list is copied first so handlers can add
            // behaviours while the loop runs.
            foreach (InGame.Components.Component comp in new List<InGame.Components.Component>(_obj.GetComponents(typeof(InGame.Components.ScriptedBehavior))))
            {
                NLua.LuaTable scriptSelf = (comp as InGame.Components.ScriptedBehavior).LuaSelf;
                NLua.LuaFunction func = (NLua.LuaFunction)scriptSelf[_strMethodName];
                NetworkMessageSide side;
                if (func != null && maNetworkMessageHandlers.TryGetValue(func, out side) && (side == NetworkMessageSide.Any || !_bSentToServer || side == NetworkMessageSide.Server))
                {
                    func.Call(scriptSelf, _args, _uiSenderPlayerId);
                }
            }
            if (_args != null)
            {
                _args.Dispose();
            }
        }

        /// <summary>
        /// Sets the position in world space; the transform works out the local position under the
        /// current parent.
        /// </summary>
        public void TransformSetPosition(NLua.LuaTable _self, NLua.LuaTable _vLuaPos)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.SetGlobalPosition(UnpackLuaVector3(_vLuaPos));
        }

        public void TransformSetPositionXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.SetGlobalPosition(new Vector3(_x, _y, _z));
        }

        /// <summary>
        /// Local forms write Position directly, so the value is relative to the parent, or to the
        /// world for a root object.
        /// </summary>
        public void TransformSetLocalPosition(NLua.LuaTable _self, NLua.LuaTable _vLuaPos)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.Position = UnpackLuaVector3(_vLuaPos);
        }
        
        public void TransformSetLocalPositionXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.Position = new Vector3(_x, _y, _z);
        }

        /// <summary>
        /// Euler angles arrive in degrees, as (pitch, yaw, roll) in (X, Y, Z), and are reordered
        /// for CreateFromYawPitchRoll: Y is the yaw, X the pitch and Z the roll. For example, (0,
        /// 90, 0) gives a quarter turn about the Y axis.
        /// </summary>
        public void TransformSetEulerAngles(NLua.LuaTable _self, NLua.LuaTable _vLuaEulerAngles)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = UnpackLuaVector3(_vLuaEulerAngles);
            transform.SetGlobalOrientation(Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedEulerAngles.Y), MathHelper.ToRadians(vTranslatedEulerAngles.X), MathHelper.ToRadians(vTranslatedEulerAngles.Z)));
        }

        public void TransformSetEulerAnglesXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = new Vector3(_x, _y, _z);
            transform.SetGlobalOrientation(Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedEulerAngles.Y), MathHelper.ToRadians(vTranslatedEulerAngles.X), MathHelper.ToRadians(vTranslatedEulerAngles.Z)));
        }
        
        /// <summary>
        /// Local orientation is replaced outright; the parent's rotation still applies on top of
        /// it.
        /// </summary>
        public void TransformSetLocalEulerAngles(NLua.LuaTable _self, NLua.LuaTable _vLuaEulerAngles)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = UnpackLuaVector3(_vLuaEulerAngles);
            transform.Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedEulerAngles.Y), MathHelper.ToRadians(vTranslatedEulerAngles.X), MathHelper.ToRadians(vTranslatedEulerAngles.Z));
        }

        public void TransformSetLocalEulerAnglesXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = new Vector3(_x, _y, _z);
            transform.Orientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedEulerAngles.Y), MathHelper.ToRadians(vTranslatedEulerAngles.X), MathHelper.ToRadians(vTranslatedEulerAngles.Z));
        }


        /// <summary>
        /// The quaternion is taken as a world orientation; the transform works out the local
        /// orientation from it.
        /// </summary>
        public void TransformSetOrientation(NLua.LuaTable _self, NLua.LuaTable _qLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.SetGlobalOrientation(vTranslatedOrientation);
        }

        public void TransformSetLocalOrientation(NLua.LuaTable _self, NLua.LuaTable _qLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.Orientation = vTranslatedOrientation;
        }

        public void TransformSetLocalScale(NLua.LuaTable _self, NLua.LuaTable _vLuaScale)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.Scale = UnpackLuaVector3(_vLuaScale);
        }

        public void TransformSetLocalScaleXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.Scale = new Vector3(_x, _y, _z);
        }
        
        /// <summary>
        /// Getters return new Lua tables built from copies of the values, so changing a returned
        /// vector does not move the object.
        /// </summary>
        public NLua.LuaTable TransformGetPosition(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedPos = transform.GetGlobalPosition();
            return CreateLuaVector3(vTranslatedPos, true);
        }
        public NLua.LuaTable TransformGetLocalPosition(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            return CreateLuaVector3(transform.Position, true);
        }

        
        /// <summary>
        /// Euler angles are read back from the quaternion, so they may differ from the angles that
        /// were set when several angle sets give the same rotation.
        /// </summary>
        public NLua.LuaTable TransformGetEulerAngles(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = transform.GetGlobalOrientation().ToEulerAngles();
            return CreateLuaVector3(vTranslatedEulerAngles, true);
        }

        public NLua.LuaTable TransformGetLocalEulerAngles(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedEulerAngles = transform.Orientation.ToEulerAngles();
            return CreateLuaVector3(vTranslatedEulerAngles, true);
        }

        public NLua.LuaTable TransformGetOrientation(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = transform.GetGlobalOrientation();
            return CreateLuaQuaternion(vTranslatedOrientation, true);
        }

        public NLua.LuaTable TransformGetLocalOrientation(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = transform.Orientation;
            return CreateLuaQuaternion(vTranslatedOrientation, true);
        }

        public NLua.LuaTable TransformGetLocalScale(NLua.LuaTable _self)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            return CreateLuaVector3(transform.Scale, true);
        }

        /// <summary>
        /// Adds a world-space offset to the world position, so the parent's rotation and scale do
        /// not change the direction of the move.
        /// </summary>
        public void TransformMove(NLua.LuaTable _self, NLua.LuaTable _vLuaOffset)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedPos = transform.GetGlobalPosition() + UnpackLuaVector3(_vLuaOffset);
            transform.SetGlobalPosition(vTranslatedPos);
        }

        public void TransformMoveXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedPos = transform.GetGlobalPosition() + new Vector3(_x, _y, _z);
            transform.SetGlobalPosition(vTranslatedPos);
        }
        
        /// <summary>
        /// Rotates the offset by the object's local orientation and adds it to the local position,
        /// so the move follows the object's own facing in parent space. For example, with a 90
        /// degree yaw, an offset (0,0,-1) turns into (-1,0,0). The parent's own rotation is not
        /// applied.
        /// </summary>
        public void TransformMoveOriented(NLua.LuaTable _self, NLua.LuaTable _vLuaOffset)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            
            Vector3 vTranslatedOffset = UnpackLuaVector3(_vLuaOffset);
            transform.Position += Vector3.Transform(vTranslatedOffset, transform.Orientation);
        }

        public void TransformMoveOrientedXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedOffset = new Vector3(_x, _y, _z);
            transform.Position += Vector3.Transform(vTranslatedOffset, transform.Orientation);
        }
        
        /// <summary>
        /// Adds the offset to the local position as it is, without rotating it, so the move is
        /// along the parent's axes.
        /// </summary>
        public void TransformMoveLocal(NLua.LuaTable _self, NLua.LuaTable _vLuaOffset)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            
            Vector3 vTranslatedOffset = UnpackLuaVector3(_vLuaOffset);
            transform.Position += vTranslatedOffset;
        }

        public void TransformMoveLocalXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedOffset = new Vector3(_x, _y, _z);
            transform.Position += vTranslatedOffset;
        }

        /// <summary>
        /// The increment is multiplied on the left of the world orientation, so it turns the object
        /// about world axes: the current rotation is applied first, then the increment.
        /// </summary>
        public void TransformRotateEulerAngles(NLua.LuaTable _self, NLua.LuaTable _vLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedOrientation = UnpackLuaVector3(_vLuaOrientation);
            Quaternion vNewOrientation = transform.GetGlobalOrientation();
            vNewOrientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedOrientation.Y), MathHelper.ToRadians(vTranslatedOrientation.X), MathHelper.ToRadians(vTranslatedOrientation.Z)) * vNewOrientation;
            transform.SetGlobalOrientation(vNewOrientation);
        }

        public void TransformRotateEulerAnglesXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vNewOrientation = transform.GetGlobalOrientation();
            vNewOrientation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z)) * vNewOrientation;
            transform.SetGlobalOrientation(vNewOrientation);
        }

        /// <summary>
        /// The increment is multiplied on the right of the local orientation, so it turns the
        /// object about its own axes.
        /// </summary>
        public void TransformRotateLocalEulerAngles(NLua.LuaTable _self, NLua.LuaTable _vLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Vector3 vTranslatedOrientation = UnpackLuaVector3(_vLuaOrientation);
            transform.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vTranslatedOrientation.Y), MathHelper.ToRadians(vTranslatedOrientation.X), MathHelper.ToRadians(vTranslatedOrientation.Z));
        }
        
        public void TransformRotateLocalEulerAnglesXYZ(NLua.LuaTable _self, float _x, float _y, float _z)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            transform.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z));
        }

        /// <summary>
        /// Quaternion form of TransformRotateEulerAngles: the increment multiplies the world
        /// orientation from the left.
        /// </summary>
        public void TransformRotate(NLua.LuaTable _self, NLua.LuaTable _qLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            Quaternion vNewOrientation = transform.GetGlobalOrientation();
            vNewOrientation = vTranslatedOrientation * vNewOrientation;
            transform.SetGlobalOrientation(vNewOrientation);
        }
    
        /// <summary>
        /// Quaternion form of TransformRotateLocalEulerAngles: the increment multiplies the local
        /// orientation from the right.
        /// </summary>
        public void TransformRotateLocal(NLua.LuaTable _self, NLua.LuaTable _qLuaOrientation)
        {
            InGame.Components.Transform transform = _self["inner"] as InGame.Components.Transform; 
            _self.Dispose();

            Quaternion vTranslatedOrientation = UnpackLuaQuaternion(_qLuaOrientation);
            transform.Orientation *= vTranslatedOrientation;
        }

        /// <summary>
        /// The script-facing enum is cast to the renderer's projection enum by numeric value, so
        /// the two enums need matching values for each mode.
        /// </summary>
        public void CameraSetProjectionMode(NLua.LuaTable _self, Camera.CameraProjectionMode _projectionMode)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera;
            _self.Dispose();
            cameraComponent.ActualCamera.ProjectionMode = (CraftStudio.Render.Camera.ProjectionMode)_projectionMode;
        }

        public Camera.CameraProjectionMode CameraGetProjectionMode(NLua.LuaTable _self)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera;
            _self.Dispose();
            return (Camera.CameraProjectionMode)cameraComponent.ActualCamera.ProjectionMode;
        }
        
        /// <summary>
        /// The script gives the field of view in degrees and the renderer stores radians: 60
        /// becomes about 1.047, and CameraGetFOV turns it back to degrees.
        /// </summary>
        public void CameraSetFOV(NLua.LuaTable _self, float _fFOV)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            cameraComponent.ActualCamera.FOV = MathHelper.ToRadians(_fFOV);
        }

        public float CameraGetFOV(NLua.LuaTable _self)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            return MathHelper.ToDegrees(cameraComponent.ActualCamera.FOV);
        }

        /// <summary>
        /// The orthographic scale is passed through without conversion.
        /// </summary>
        public void CameraSetOrthographicScale(NLua.LuaTable _self, float _fOrthographicScale)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            cameraComponent.ActualCamera.OrthographicScale = _fOrthographicScale;
        }

        public float CameraGetOrthographicScale(NLua.LuaTable _self)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            return cameraComponent.ActualCamera.OrthographicScale;
        }

        /// <summary>
        /// Stores the viewport position on the camera component as given; no range check is made
        /// here.
        /// </summary>
        public void CameraSetRenderViewportPosition(NLua.LuaTable _self, float _fX, float _fY)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            cameraComponent.ViewportPosition = new Vector2(_fX, _fY);
        }

        /// <summary>
        /// Returns the stored viewport position as a new table with fields x and y.
        /// </summary>
        public NLua.LuaTable CameraGetRenderViewportPosition(NLua.LuaTable _self)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            NLua.LuaTable posData = Lua.NewTable();
            posData["x"] = cameraComponent.ViewportPosition.X;
            posData["y"] = cameraComponent.ViewportPosition.Y;
            
            return posData;
        }

        /// <summary>
        /// Stores the viewport size on the camera component as given, in the same units as the
        /// position.
        /// </summary>
        public void CameraSetRenderViewportSize(NLua.LuaTable _self, float _fWidth, float _fHeight)
        {
            InGame.Components.Camera cameraComponent = _self["inner"] as InGame.Components.Camera; 
            _self.Dispose();

            cameraComponent.ViewportSize = new Vector2(_fWidth, _fHeight);
        }
    }
}
