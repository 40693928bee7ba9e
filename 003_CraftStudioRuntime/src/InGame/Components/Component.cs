/*
 * Runtime components attach to a GameObject, and each one is paired with a Lua table that scripts
 * see as the component. Create turns a project data component into a runtime one: it looks up the
 * runtime class in Instances and calls that class's constructor taking the GameObject and the
 * project component. Subclasses override Update, the lifecycle hooks and the rendering and
 * map-chunk hooks. OnDestroy unlinks the Lua table from the component.
 */
using System;
using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;
using NLua;

namespace CraftStudioRuntime.InGame.Components
{
    internal abstract class Component
    {
        public GameObject GameObject { get; private set; }
        public LuaTable LuaSelf { get; protected set; }
        public abstract void Update(float _fElapsedTime);

        // constructors

        public Component(GameObject _obj)
        {
            GameObject = _obj;
            // This constructor asks the script API to build the Lua table. The two-argument
            // constructor below takes an existing table instead.
            LuaSelf = GameObject.GameInstance.ScriptAPI.SetupLuaComponent(this);
        }

        public Component(GameObject _obj, LuaTable _self)
        {
            GameObject = _obj;
            LuaSelf = _self;
        }

        // events

        public virtual void WarmUp() { }
        public virtual void Awake() { }
        public virtual void Start() { }

        public virtual void OnDestroy()
        {
            // Clears the table's inner and gameObject entries, then drops the table itself.
            // MapRenderer calls this after its own cleanup, and LuaSelf is null from then on.
            LuaSelf["inner"] = null;
            LuaSelf["gameObject"] = null;
            LuaSelf = null;
        }

        // features

        public virtual bool ShouldRender(Matrix _mtxViewProj) { return false; }
        public virtual void MarkMapChunkDirty(IntVector3 _chunkLocation) { }

        /// <summary>
        /// Keys are exact project component types. A type missing here makes Create throw
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static Dictionary<Type, Type> Instances = new Dictionary<Type, Type>
        {
            { typeof (CraftStudioCommon.ProjectData.Components.Transform), typeof (Transform) },
            { typeof (CraftStudioCommon.ProjectData.Components.Camera), typeof (Camera) },
            { typeof (CraftStudioCommon.ProjectData.Components.ModelRenderer), typeof (ModelRenderer) },
            { typeof (CraftStudioCommon.ProjectData.Components.MapRenderer), typeof (MapRenderer) },
            { typeof (CraftStudioCommon.ProjectData.Components.TextRenderer), typeof (TextRenderer) },
            { typeof (CraftStudioCommon.ProjectData.Components.ScriptedBehavior), typeof (ScriptedBehavior) },
            { typeof (CraftStudioCommon.ProjectData.Components.Physics), typeof (Physics) },
            { typeof (CraftStudioCommon.ProjectData.Components.NetworkSync), typeof (NetworkSync) },
        };

        /// <summary>
        /// Builds the runtime component registered in Instances for the project component's type.
        /// </summary>
        public static Component Create(GameObject _gameObject, CraftStudioCommon.ProjectData.Components.Component _component)
        {
            // The lookup uses the exact runtime type, so a subclass of a listed project type is
            // not found. The runtime class needs a public constructor taking (GameObject, that
            // exact project type). Otherwise GetConstructor returns null and Invoke fails with a
            // null reference.
            Type componentType = _component.GetType();
            return (Component)Instances[componentType].GetConstructor(new Type[] { typeof(GameObject), componentType }).Invoke(new object[] { _gameObject, _component });
        }
    }
}
