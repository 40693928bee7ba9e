/*
 * Binds a game object to a Lua script from the game package. The constructor finds the script
 * table by id, creates a Lua-side instance table through the constructor registered for this type,
 * copies saved or default property values into it, and caches the script's Awake, Start and Update
 * functions. The lifecycle overrides call whichever of these exist, with the instance table as
 * self, and log Lua errors instead of rethrowing them. OnDestroy drops the cached functions.
 */
using CraftStudioCommon.ProjectData;
using NLua;
using NLua.Exceptions;
using System;

namespace CraftStudioRuntime.InGame.Components
{
    /// <summary>
    /// Scripted behavior component.
    /// </summary>
    internal class ScriptedBehavior : Component
    {
        /// <summary>
        /// Read from the project data component; UInt16.MaxValue means no script is attached.
        /// </summary>
        public UInt16 ScriptId
        {
            get { return mComponent.ScriptId; }
        }

        /// <summary>
        /// Null when the script defines no Awake; each lifecycle method checks for null and then
        /// does nothing.
        /// </summary>
        private LuaFunction mAwakeFunc;
        private LuaFunction mStartFunc;
        private LuaFunction mUpdateFunc;
        private CraftStudioCommon.ProjectData.Components.ScriptedBehavior mComponent;

        public ScriptedBehavior(GameObject _obj, CraftStudioCommon.ProjectData.Components.ScriptedBehavior _component)
            : base(_obj, null)
        {
            mComponent = _component;

            // MaxValue marks an unassigned script, so the component gets neither a Lua instance
            // table nor callbacks.
            if (_component.ScriptId != UInt16.MaxValue)
            {
                LuaTable luaScript;
                // An unknown id is logged and construction stops early, so LuaSelf and the
                // callbacks stay unset.
                if (!GameObject.GameInstance.ScriptAPI.LuaAssets.TryGetValue(_component.ScriptId, out luaScript))
                {
                    Console.WriteLine("Can't initialize ScriptedBehavior component on game object \"{0}\": no script with id {1} in game package", _obj.Name, _component.ScriptId);
                    return;
                }

                var luaNew = GameObject.GameInstance.ScriptAPI.LuaComponentNews[typeof(ScriptedBehavior)];
                // Calls the registered Lua constructor with this component, the owning object's
                // Lua table and the script table; its first return value becomes the instance
                // table that SetupScriptProperties writes into.
                LuaSelf = luaNew.Call(null, this, GameObject.LuaSelf, luaScript)[0] as LuaTable;

                // The script table's "inner" entry holds the Script asset whose property
                // descriptions are applied next.
                var script = (Script)luaScript["inner"];

                // Setup initial properties
                SetupScriptProperties(script.ScriptProperties);

                // Components' functions
                mAwakeFunc = luaScript["Awake"] as LuaFunction;
                // The as casts give null for absent or non-function entries, which the lifecycle
                // methods treat as nothing to call.
                mStartFunc = luaScript["Start"] as LuaFunction;
                mUpdateFunc = luaScript["Update"] as LuaFunction;
            }
        }

        /// <summary>
        /// Fill properties.
        /// </summary>
        /// <param name="_lProperties">Properties descriptions.</param>
        private void SetupScriptProperties(System.Collections.Generic.List<ScriptProperty> _lProperties)
        {
            foreach (ScriptProperty prop in _lProperties)
            {
                ScriptPropertyValue propValue;
                // A value saved on the component under the property's id wins over the default;
                // e.g. a Number property with default 5 and saved value 2 sets 2 on LuaSelf under
                // the property name.
                var useDefault = !mComponent.ScriptPropertyValuesById.TryGetValue(prop.Id, out propValue);
                switch (prop.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        LuaSelf[prop.PropertyName] = useDefault ? prop.DefaultValue.BooleanValue : propValue.BooleanValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        LuaSelf[prop.PropertyName] = useDefault ? prop.DefaultValue.NumberValue : propValue.NumberValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        LuaSelf[prop.PropertyName] = useDefault ? prop.DefaultValue.StringValue : propValue.StringValue;
                        break;
                    default:
                        // Any other property type throws, and since this runs inside the
                        // constructor the exception escapes construction.
                        throw new NotSupportedException();
                }
            }
        }

        public override void WarmUp()
        {
            throw new NotSupportedException();
        }

        public override void Awake()
        {
            if (mAwakeFunc != null)
            {
                try
                {
                    // LuaSelf is the only argument, so the Lua function receives it as self.
                    mAwakeFunc.Call(LuaSelf);
                }
                catch (LuaScriptException e)
                {
                    // Only LuaScriptException is caught; the log names the script by its fully
                    // qualified asset name and id.
                    Console.Error.WriteLine(String.Format("Lua error in Behavior:Awake() \"{0}\" ({1})", GameObject.GameInstance.Game.GamePackage.AssetFQNames[ScriptId], ScriptId));
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        public override void Start()
        {
            if (mStartFunc != null)
            {
                try
                {
                    mStartFunc.Call(LuaSelf);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine(String.Format("Lua error in Behavior:Start() \"{0}\" ({1})", GameObject.GameInstance.Game.GamePackage.AssetFQNames[ScriptId], ScriptId));
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        public override void Update(float _fElapsedTime)
        {
            if (mUpdateFunc != null)
            {
                try
                {
                    // The elapsed time is not passed to Lua; the function gets only self.
                    mUpdateFunc.Call(LuaSelf);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine(String.Format("Lua error in Behavior:Update() \"{0}\" ({1})", GameObject.GameInstance.Game.GamePackage.AssetFQNames[ScriptId], ScriptId));
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        public override void OnDestroy()
        {
            // Lua cleanup
            this.mAwakeFunc = null;
            this.mStartFunc = null;
            this.mUpdateFunc = null;
            // Base cleanup runs only when LuaSelf is non-null, as it is once the constructor has
            // created the instance table.
            if (LuaSelf != null)
            {
                base.OnDestroy();
            }
        }
    }
}
