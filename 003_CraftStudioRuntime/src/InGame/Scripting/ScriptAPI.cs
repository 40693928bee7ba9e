/*
 * Builds the Lua scripting environment for one game instance and bridges calls from Lua scripts to
 * engine objects. The constructor runs SetupAPI, which creates the Lua state's globals, loads the
 * Lua math files and defines one Lua class per asset and component type. It then wraps every
 * package asset in a Lua table, decodes sound data, and runs each script asset with the global
 * Behavior bound to that script's asset table. Lua wrappers hold the engine object in an inner
 * field. Each registered bridge method reads inner, disposes the wrapper reference it was handed,
 * then acts on the engine object, building new Lua vectors, quaternions and rays through cached
 * Lua constructors. ScriptAPIVersion decides which C# method backs some Lua names. Networking
 * keeps one Lua callback per event and a table of allowed message handlers, packs argument tables
 * into Lidgren messages, and dispatches incoming messages back to behavior methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NuclearWinter;
using LuaInterface;
using CraftStudio.Render;
using CraftStudio.Render.Map;
using CraftStudio.Render.Font;
using CraftStudioCommon;
using CraftStudioCommon.Physics;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Runtime;
using CraftStudioCommon.Xna;
using CraftStudioRuntime.InGame.Components;
using Lidgren.Network;
using System.IO;
using Microsoft.Xna.Framework.Input;
using CraftStudioRuntime.Input;
using BulletXNA.BulletDynamics;
using BulletXNA.LinearMath;
using BulletXNA.BulletCollision;

namespace CraftStudioRuntime.InGame.Scripting
{
    /// <summary>
    /// Registrations find methods by name with GetType().GetMethod(string). Renaming a public
    /// method without changing its registration string makes GetMethod return null for that entry.
    /// Adding a second overload with an already registered name makes GetMethod throw
    /// AmbiguousMatchException.
    /// </summary>
    [Obfuscation( Exclude = true )]
    class ScriptAPI
    {
        /// <summary>
        /// WriteRemoteMessageTable writes this enum as one tag byte before each value, using its
        /// numeric value: String 0, Number 1, Boolean 2, Table 3. Reordering or inserting members
        /// changes the bytes sent, so both ends must use the same order.
        /// </summary>
        public enum NetworkMessageArgType
        {
            String,
            Number,
            Boolean,
            Table
        }

        /// <summary>
        /// Side a registered Lua message handler accepts. GameObjectRemoteSendMessage compares it
        /// with whether the incoming message was sent to the server. Scripts see the values as
        /// CS.Network.MessageSide.
        /// </summary>
        public enum NetworkMessageSide
        {
            /// <summary>
            /// In dispatch, a Players handler runs only for messages that were not sent to the
            /// server.
            /// </summary>
            Players,
            /// <summary>
            /// In dispatch, Server passes the side test unconditionally, so such a handler runs for
            /// messages in both directions.
            /// </summary>
            Server,
            /// <summary>
            /// Passes the side test for every incoming message.
            /// </summary>
            Any
        }

        /// <summary>
        /// Lidgren peer identifier used by both NetworkServerStart and NetworkConnect, so a server
        /// and client started through this class configure the same identifier.
        /// </summary>
        private const string RuntimeAppIdentifier = "CraftStudioRuntime";

        /// <summary>
        /// Vector3.New, Quaternion.New, Plane.New and Ray.New from the Lua math files, fetched once
        /// in SetupAPI after those files have run. CreateLuaVector3, CreateLuaQuaternion and
        /// CreateLuaRay call them to build Lua-side values.
        /// </summary>
        private LuaFunction mLuaVector3New;
        private LuaFunction mLuaQuaternionNew;
        private LuaFunction mLuaPlaneNew;
        private LuaFunction mLuaRayNew;
        /// <summary>
        /// Lua callback set by CraftStudio.Input.OnTextEntered. Update calls it once per entered
        /// character, and a replaced callback is disposed first.
        /// </summary>
        private LuaFunction mInputTextEnteredCallback;
        /// <summary>
        /// Set by NetworkConnect for each attempt and disposed and cleared by ResetClient. A later
        /// connect or disconnect drops the previous attempt's callback.
        /// </summary>
        private LuaFunction mNetworkConnectedCallback;
        /// <summary>
        /// Set by CS.Network.OnDisconnected. ResetClient leaves it in place, so it also fires for
        /// the connect failure reported inside NetworkConnect.
        /// </summary>
        private LuaFunction mNetworkDisconnectedCallback;
        /// <summary>
        /// Set by CS.Network.OnLatencyUpdated. NotifyNetworkLatencyUpdated calls it with the
        /// latency as a number.
        /// </summary>
        private LuaFunction mNetworkLatencyUpdatedCallback;
        /// <summary>
        /// Set by CS.Network.Server.OnPlayerJoined. It receives a table with id, name and
        /// authenticated fields.
        /// </summary>
        private LuaFunction mNetworkServerPlayerJoinedCallback;
        /// <summary>
        /// Set by CS.Network.Server.OnPlayerLeft. NotifyNetworkServerPlayerLeft calls it with the
        /// player id only.
        /// </summary>
        private LuaFunction mNetworkServerPlayerLeftCallback;
        /// <summary>
        /// Set by CS.Network.Server.OnPlayerLatencyUpdated. It is called with the player id and the
        /// latency.
        /// </summary>
        private LuaFunction mNetworkServerPlayerLatencyUpdatedCallback;
        /// <summary>
        /// Lua functions allowed to receive remote messages, keyed by the function object, each
        /// with the side it accepts. GameObjectRemoteSendMessage ignores behavior methods that are
        /// not in this table. Registering the same function a second time throws.
        /// </summary>
        private Dictionary<LuaFunction, NetworkMessageSide> maNetworkMessageHandlers = new Dictionary<LuaFunction,NetworkMessageSide>();

        /// <summary>
        /// Lua New function of the matching Lua class for each engine asset type, keyed by exact
        /// runtime type and filled by SetupAssetsAPI. MakeLuaAsset and SoundCreateInstance look
        /// types up here, so a type without an entry makes them throw KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, LuaFunction> maLuaAssetNews;
        /// <summary>
        /// Decoded SoundEffect per Sound asset id, filled in the constructor only for sounds whose
        /// RawData is non-null. SoundPlay and SoundCreateInstance index it directly, so a sound
        /// without data throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<ushort, SoundEffect> maSoundEffectsByAssetId;

        /// <summary>
        /// GameObject.New from SetupGameObjectAPI. SetupLuaGameObject uses it to wrap engine game
        /// objects.
        /// </summary>
        private LuaFunction mLuaGameObjectNew;

        /// <summary>
        /// Order matters here. SetupAPI fills maLuaAssetNews before any asset is wrapped, and every
        /// asset gets its Lua table before any script runs. A script therefore finds all other
        /// assets through FindAsset or LuaAssets while it loads.
        /// </summary>
        public ScriptAPI( GameInstance _gameInstance )
        {
            GameInstance = _gameInstance;
            // One Lua state per ScriptAPI instance. Every registered function below is bound to
            // this instance.
            Lua = new Lua();
            maLuaAssetNews = new Dictionary<Type, LuaFunction>();
            LuaComponentNews = new Dictionary<Type, LuaFunction>();
            maSoundEffectsByAssetId = new Dictionary<ushort, SoundEffect>();

            SetupAPI();
            
            // Every package asset gets a Lua wrapper keyed by its id, whatever its type. Script
            // assets are collected here and run only after the loop, once every wrapper exists.
            LuaAssets = new Dictionary<ushort, LuaTable>();
            var aScripts = new List<Script>();
            foreach ( var pAssetInPackage in GameInstance.Game.GamePackage.Assets.Values )
            {
                // MakeLuaAsset throws KeyNotFoundException for an asset type with no registered
                // constructor. That exception is not caught, so it aborts the constructor.
                LuaAssets[pAssetInPackage.Id] = MakeLuaAsset( pAssetInPackage );
                if ( pAssetInPackage is Script )
                {
                    aScripts.Add( pAssetInPackage as Script );
                }
                else if ( pAssetInPackage is Sound )
                {
                    Sound pSound = pAssetInPackage as Sound;
                    // A Sound with null RawData still gets a Lua wrapper but no SoundEffect, so
                    // playing it later fails at the dictionary lookup.
                    if ( pSound.RawData != null )
                    {
                        // The memory stream wraps the raw bytes and is disposed right after
                        // SoundEffect.FromStream returns.
                        using ( MemoryStream pStream = new MemoryStream( pSound.RawData ) )
                        {
                            maSoundEffectsByAssetId[pAssetInPackage.Id] = SoundEffect.FromStream( pStream );
                        }
                    }
                }
            }

            foreach ( Script pScript in aScripts )
            {
                // A script defines its methods on the global Behavior, which is bound here to that
                // script's asset table. The asset template sets each asset table's __index to
                // itself, so any table whose metatable is this asset table finds those methods.
                Lua["Behavior"] = LuaAssets[pScript.Id];

                try
                {
                    // Visual scripts are first serialized to Lua source for the package's
                    // ScriptAPIVersion. Text scripts run as stored.
                    string cscriptContent = pScript.IsVisual ?
                        pScript.SerializeToLua( GameInstance.Game.GamePackage.ScriptAPIVersion ) :
                        pScript.Content;
                    // The chunk name carries the script's full name and id, so Lua error messages
                    // point at the right script.
                    Lua.DoString( cscriptContent, string.Format( "Behavior {0} ({1})",
                        GameInstance.Game.GamePackage.AssetFQNames[pScript.Id], pScript.Id ) );
                }
                catch ( LuaScriptException _exc )
                {
                    // A script that fails is logged to standard error and skipped, and the
                    // remaining scripts still load. Any statements it ran before the error have
                    // already taken effect on its asset table.
                    Console.Error.WriteLine( string.Format( "Lua error while loading script \"{0}\" ({1})",
                        GameInstance.Game.GamePackage.AssetFQNames[pScript.Id], pScript.Id ) );
                    Console.Error.WriteLine( _exc.Source + _exc.Message );
                }
                catch ( Exception _exc )
                {
                    // Exceptions that are not LuaScriptException, such as one thrown while
                    // serializing a visual script, are logged the same way.
                    Console.Error.WriteLine( string.Format( "Error while loading script \"{0}\" ({1})",
                        GameInstance.Game.GamePackage.AssetFQNames[pScript.Id], pScript.Id ) );
                    Console.Error.WriteLine( _exc.Source + _exc.Message );
                }
            }
            // Cleared after the loop, so the global no longer refers to the last script's asset
            // table.
            Lua["Behavior"] = null;

            // Starts with no scene change requested.
            Reset();
        }

        public GameInstance GameInstance { get; private set; }
        public Lua Lua { get; private set; }
        /// <summary>
        /// Lua wrapper per asset id: package assets from the constructor, plus maps loaded by
        /// MapLoadFromPackage. Getters such as ModelRendererGetModel return these stored tables, so
        /// Lua always sees the same table for a given asset.
        /// </summary>
        public Dictionary<ushort, LuaTable> LuaAssets { get; private set; }
        /// <summary>
        /// Scene id requested by LoadScene. ushort.MaxValue means no request, and Reset restores
        /// that value.
        /// </summary>
        public ushort SceneIdToLoad { get; private set; }
        /// <summary>
        /// Lua New function per runtime component type, filled by SetupComponentsAPI and used by
        /// SetupLuaComponent.
        /// </summary>
        public Dictionary<Type, LuaFunction> LuaComponentNews { get; private set; }
        
        /// <summary>
        /// Calls the type's Lua New with a nil self and the asset, then returns the first result as
        /// a table. The lookup uses the exact runtime type, so a subclass of a listed asset type
        /// needs its own entry.
        /// </summary>
        private LuaTable MakeLuaAsset( Asset _asset )
        {
            return maLuaAssetNews[_asset.GetType()].Call( null, _asset )[0] as LuaTable;
        }

        /// <summary>
        /// Registered as GetPathInPackage on every asset class. In Lua, asset:GetPathInPackage()
        /// passes the asset table as _luaAsset. The method returns the full name recorded for the
        /// asset's id in AssetFQNames.
        /// </summary>
        public string GetAssetPathInPackage( LuaTable _luaAsset )
        {
            var inner = (Asset)_luaAsset["inner"];
            // The wrapper reference is released before the lookup, so a failing lookup does not
            // leave it held.
            _luaAsset.Dispose();
            return GameInstance.Game.GamePackage.AssetFQNames[inner.Id];
        }

        /// <summary>
        /// Per-frame hook that forwards each character of InputMgr.EnteredText as a one-character
        /// string. Typing "ab" within one frame calls the callback twice, first with "a", then with
        /// "b".
        /// </summary>
        public void Update( float _fElapsedTime )
        {
            foreach ( var c in GameInstance.Game.InputMgr.EnteredText )
            {
                // Checked inside the loop, so with no callback registered the entered text is read
                // and ignored.
                if ( mInputTextEnteredCallback != null )
                {
                    mInputTextEnteredCallback.Call( c.ToString() );
                }
            }
        }

        public void Reset()
        {
            SceneIdToLoad = ushort.MaxValue;
        }

        /// <summary>
        /// Builds the global Lua API in a fixed order. First come the engine functions, then the
        /// math Lua files, then the Ray helpers that need the Ray table, then the sub-tables and
        /// the asset, GameObject and component classes. For API version 5 and up, Strict.lua runs
        /// last and the debug library is removed.
        /// </summary>
        private void SetupAPI()
        {
            // Lua sources live in a Lua folder under the runtime's content root directory.
            string strLuaDir = Path.Combine( GameInstance.Game.RuntimePath, GameInstance.Game.Content.RootDirectory, "Lua" );
            Type thisType = GetType();

            Lua.NewTable( "CraftStudio" );
            // CS refers to the same table as CraftStudio, so CraftStudio.X and CS.X name the same
            // value. The CS.Network tables created below therefore also appear as
            // CraftStudio.Network.
            Lua["CS"] = Lua["CraftStudio"];

            // RegisterFunction binds a public method of this instance to a dotted Lua name.
            // GetMethod(string) without binding flags only finds public members, so a registered
            // method must stay public.
            Lua.RegisterFunction( "CraftStudio.LoadScene", this, thisType.GetMethod( "LoadScene" ) );
            Lua.RegisterFunction( "CraftStudio.AppendScene", this, thisType.GetMethod( "AppendScene" ) );
            Lua.RegisterFunction( "CraftStudio.Exit", this, thisType.GetMethod( "Exit" ) );

            Lua.RegisterFunction( "CraftStudio.Instantiate", this, thisType.GetMethod( "Instantiate" ) );
            Lua.RegisterFunction( "CraftStudio.Destroy", this, thisType.GetMethod( "Destroy" ) );
            Lua.RegisterFunction( "CraftStudio.CreateGameObject", this, thisType.GetMethod( "CreateGameObject" ) );
            Lua.RegisterFunction( "CraftStudio.FindGameObject", this, thisType.GetMethod( "FindGameObject" ) );
            Lua.RegisterFunction( "CraftStudio.FindAsset", this, thisType.GetMethod( "FindAsset" ) );
            Lua.RegisterFunction( "CraftStudio.GetRootGameObjects", this, thisType.GetMethod( "GetRootGameObjects" ) );

            // The math files load in this order: Misc, Vector3, Quaternion, Plane, Ray. The Ray.*
            // registrations and Ray:Get*HitInfo definitions below need the Ray table that Ray.lua
            // creates.
            Lua.DoFile( Path.Combine( strLuaDir, Path.Combine( "Math", "Misc.lua" ) ) );
            Lua.DoFile( Path.Combine( strLuaDir, Path.Combine( "Math", "Vector3.lua" ) ) );
            Lua.DoFile( Path.Combine( strLuaDir, Path.Combine( "Math", "Quaternion.lua" ) ) );
            Lua.DoFile( Path.Combine( strLuaDir, Path.Combine( "Math", "Plane.lua" ) ) );
            Lua.DoFile( Path.Combine( strLuaDir, Path.Combine( "Math", "Ray.lua" ) ) );

            // Packages older than API version 3 get Vector3.Forward and Vector3.Left as aliases of
            // UnitZ and UnitX.
            if ( GameInstance.Game.GamePackage.ScriptAPIVersion < 3 )
            {
                Lua["Vector3.Forward"] = Lua["Vector3.UnitZ"];
                Lua["Vector3.Left"] = Lua["Vector3.UnitX"];
            }

            // These constructors are cached once here, and every Create* helper relies on them
            // being set.
            mLuaVector3New = Lua.GetFunction( "Vector3.New" );
            mLuaQuaternionNew = Lua.GetFunction( "Quaternion.New" );
            mLuaPlaneNew = Lua.GetFunction( "Plane.New" );
            mLuaRayNew = Lua.GetFunction( "Ray.New" );
            // The Intersects* methods return a distance plus out parameters. LuaInterface hands
            // out parameters back to Lua as extra return values, which the Lua wrappers below
            // collect into named fields.
            Lua.RegisterFunction( "Ray.IntersectsModelRenderer", this, thisType.GetMethod( "RayIntersectsModelRenderer" ) );
            Lua.RegisterFunction( "Ray.IntersectsMapRenderer", this, thisType.GetMethod( "RayIntersectsMapRenderer" ) );
            Lua.RegisterFunction( "Ray.IntersectsTextRenderer", this, thisType.GetMethod( "RayIntersectsTextRenderer" ) );
            // Wraps the two results of IntersectsModelRenderer into a table. On a miss both values
            // are nil, and nil fields are absent in a Lua table, so the result is an empty table.
            Lua.DoString( @"function Ray:GetModelRendererHitInfo( modelRndr )
local distance, normal = self:IntersectsModelRenderer( modelRndr )
return { distance=distance, normal=normal }
end" );
            // Map hits also carry the hit block position and the adjacent block position, both in
            // script block coordinates.
            Lua.DoString( @"function Ray:GetMapRendererHitInfo( mapRndr )
local distance, normal, hitBlockLocation, adjacentBlockLocation = self:IntersectsMapRenderer( mapRndr )
return { distance=distance, normal=normal, hitBlockLocation=hitBlockLocation, adjacentBlockLocation=adjacentBlockLocation }
end" );
            Lua.DoString( @"function Ray:GetTextRendererHitInfo( textRndr )
local distance, normal = self:IntersectsTextRenderer( textRndr )
return { distance=distance, normal=normal }
end" );
            // Plane hits carry only the distance, from IntersectsPlane on the Lua Ray.
            Lua.DoString( @"function Ray:GetPlaneHitInfo( plane )
local distance = self:IntersectsPlane( plane )
return { distance=distance }
end" );

            // Each sub-table is created before any function is registered under its dotted name.
            Lua.NewTable( "CraftStudio.Screen" );
            Lua.RegisterFunction( "CraftStudio.Screen.GetSize", this, thisType.GetMethod( "ScreenGetSize" ) );
            Lua.RegisterFunction( "CraftStudio.Screen.SetSize", this, thisType.GetMethod( "ScreenSetSize" ) );
            Lua.RegisterFunction( "CraftStudio.Screen.SetResizable", this, thisType.GetMethod( "ScreenSetResizable" ) );

            Lua.NewTable( "CraftStudio.Input" );
            // Some Lua names differ from the C# names: GetAxisValue is backed by InputGetAxis.
            // Trace calls by the string passed to GetMethod.
            Lua.RegisterFunction( "CraftStudio.Input.GetAxisValue", this, thisType.GetMethod( "InputGetAxis" ) );
            Lua.RegisterFunction( "CraftStudio.Input.IsButtonDown", this, thisType.GetMethod( "InputIsButtonDown" ) );
            Lua.RegisterFunction( "CraftStudio.Input.WasButtonJustPressed", this, thisType.GetMethod( "InputWasButtonJustPressed" ) );
            Lua.RegisterFunction( "CraftStudio.Input.WasButtonJustReleased", this, thisType.GetMethod( "InputWasButtonJustReleased" ) );
            Lua.RegisterFunction( "CraftStudio.Input.SetMouseVisible", this, thisType.GetMethod( "InputSetMouseVisible" ) );
            Lua.RegisterFunction( "CraftStudio.Input.LockMouse", this, thisType.GetMethod( "InputLockMouse" ) );
            Lua.RegisterFunction( "CraftStudio.Input.UnlockMouse", this, thisType.GetMethod( "InputUnlockMouse" ) );
            Lua.RegisterFunction( "CraftStudio.Input.GetMousePosition", this, thisType.GetMethod( "InputGetMousePosition" ) );
            Lua.RegisterFunction( "CraftStudio.Input.GetMouseDelta", this, thisType.GetMethod( "InputGetMouseDelta" ) );
            Lua.RegisterFunction( "CraftStudio.Input.OnTextEntered", this, thisType.GetMethod( "InputOnTextEntered" ) );
            
            Lua.NewTable( "CraftStudio.Audio" );
            Lua.RegisterFunction( "CraftStudio.Audio.SetMasterVolume", this, thisType.GetMethod( "AudioSetMasterVolume" ) );
            Lua.RegisterFunction( "CraftStudio.Audio.GetMasterVolume", this, thisType.GetMethod( "AudioGetMasterVolume" ) );

            Lua.NewTable( "CraftStudio.Physics" );
            // Lua's CraftStudio.Physics.SetGravity is backed by CSPhysicsSetGravity. Lua's Physics
            // class, defined later, is the per-body component API.
            Lua.RegisterFunction( "CraftStudio.Physics.SetGravity", this, thisType.GetMethod( "CSPhysicsSetGravity" ) );

            // Created through the CS alias, so this is the same table as CraftStudio.Network.
            Lua.NewTable( "CS.Network" );
            Lua.NewTable( "CS.Network.Server" );
            
            // Same value as the default _iPort of NetworkServerStart and NetworkConnect.
            Lua["CS.Network.DefaultPort"] = 4233;

            Lua.RegisterFunction( "CS.Network.Server.Start", this, thisType.GetMethod( "NetworkServerStart" ) );
            Lua.RegisterFunction( "CS.Network.Server.Stop", this, thisType.GetMethod( "NetworkServerStop" ) );
            Lua.RegisterFunction( "CS.Network.Server.OnPlayerJoined", this, thisType.GetMethod( "NetworkServerOnPlayerJoined" ) );
            Lua.RegisterFunction( "CS.Network.Server.OnPlayerLeft", this, thisType.GetMethod( "NetworkServerOnPlayerLeft" ) );
            Lua.RegisterFunction( "CS.Network.Server.OnPlayerLatencyUpdated", this, thisType.GetMethod( "NetworkServerOnPlayerLatencyUpdated" ) );
            Lua.RegisterFunction( "CS.Network.Server.DisconnectPlayer", this, thisType.GetMethod( "NetworkServerDisconnectPlayer" ) );

            Lua.RegisterFunction( "CS.Network.Connect", this, thisType.GetMethod( "NetworkConnect" ) );
            Lua.RegisterFunction( "CS.Network.Disconnect", this, thisType.GetMethod( "NetworkDisconnect" ) );
            Lua.RegisterFunction( "CS.Network.OnDisconnected", this, thisType.GetMethod( "NetworkOnDisconnected" ) );
            Lua.RegisterFunction( "CS.Network.OnLatencyUpdated", this, thisType.GetMethod( "NetworkOnLatencyUpdated" ) );

            // Scripts mark here which behavior methods may be called by remote messages and from
            // which side (see GameObjectRemoteSendMessage).
            Lua.RegisterFunction( "CS.Network.RegisterMessageHandler", this, thisType.GetMethod( "NetworkRegisterMessageHandler" ) );

            Lua.NewTable( "CS.Network.MessageSide" );
            // These constants are the values scripts pass as the side argument of
            // CS.Network.RegisterMessageHandler.
            Lua["CS.Network.MessageSide.Players"] = NetworkMessageSide.Players;
            Lua["CS.Network.MessageSide.Server"] = NetworkMessageSide.Server;
            Lua["CS.Network.MessageSide.Any"] = NetworkMessageSide.Any;

            Lua.NewTable( "CS.Network.DeliveryMethod" );
            // Lidgren delivery methods that scripts may pass to NetworkSync send functions, where
            // ReliableOrdered is the default.
            Lua["CS.Network.DeliveryMethod.ReliableOrdered"] = NetDeliveryMethod.ReliableOrdered;
            Lua["CS.Network.DeliveryMethod.ReliableSequenced"] = NetDeliveryMethod.ReliableSequenced;
            Lua["CS.Network.DeliveryMethod.UnreliableSequenced"] = NetDeliveryMethod.UnreliableSequenced;

            // SetupAssetsAPI must run before the constructor calls MakeLuaAsset, which reads the
            // maLuaAssetNews entries filled there.
            SetupAssetsAPI();
            SetupGameObjectAPI();
            SetupComponentsAPI();

            // Strict and debug only from version 5
            if ( GameInstance.Game.GamePackage.ScriptAPIVersion >= 5 )
            {
                // From version 5, Strict.lua loads after every global above exists, and then the
                // debug library is removed from the Lua state. Older packages skip both steps.
                Lua.DoFile( Path.Combine( strLuaDir, "Strict.lua" ) );
                Lua.DoString( "debug = nil" );
            }
        }
        
        /// <summary>
        /// Defines one Lua class per asset type from a shared template, stores its New function in
        /// maLuaAssetNews, and registers per-type methods. Scripts call those methods with colon
        /// syntax, so the asset table arrives as the first argument.
        /// </summary>
        private void SetupAssetsAPI()
        {
            Type thisType = GetType();
                
            // Template formatted with a class name. It creates the class table with __index
            // pointing to itself. New builds { inner = asset } with the class as metatable and
            // also sets the new instance's own __index to itself, so an asset table can in turn
            // serve as a metatable. Script asset tables rely on that for behavior instances.
            // Braces are doubled because the text goes through string.Format.
            const string aseedAssetNewSrc = @"{0} = {{}}
{0}.__index = {0}
function {0}:New(inner)
self = setmetatable({{ inner = inner }}, {0})
self.__index = self
return self
end";

            // Sprite doesn't exist for now
            // Reference it anyway, so that scripts of newer versions at least compile
            Lua.DoString( string.Format( aseedAssetNewSrc, "Sprite" ) );
            maLuaAssetNews[typeof( Sprite )] = Lua.GetFunction( "Sprite.New" );
            Lua.RegisterFunction( "Sprite.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Model" ) );
            maLuaAssetNews[typeof( Model )] = Lua.GetFunction( "Model.New" );
            Lua.RegisterFunction( "Model.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "ModelAnimation" ) );
            maLuaAssetNews[typeof( ModelAnimation )] = Lua.GetFunction( "ModelAnimation.New" );
            Lua.RegisterFunction( "ModelAnimation.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Map" ) );
            maLuaAssetNews[typeof( Map )] = Lua.GetFunction( "Map.New" );
            Lua.RegisterFunction( "Map.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
            // Map block methods take script block coordinates. The C# side offsets them by
            // Map.InitialBlockPosition.
            Lua.RegisterFunction( "Map.LoadFromPackage", this, thisType.GetMethod( "MapLoadFromPackage" ) );
            Lua.RegisterFunction( "Map.GetBlockIDAt", this, thisType.GetMethod( "MapGetBlockIDAt" ) );
            Lua.RegisterFunction( "Map.GetBlockOrientationAt", this, thisType.GetMethod( "MapGetBlockOrientationAt" ) );
            Lua.RegisterFunction( "Map.SetBlockAt", this, thisType.GetMethod( "MapSetBlockAt" ) );

            // Exposes every BlockOrientation member under its C# name, so adding an enum member
            // adds a Lua constant with no change here.
            Lua.NewTable( "Map.BlockOrientation" );
            Type pBlockOrientation = typeof( BlockOrientation );
            foreach ( string sName in Enum.GetNames( pBlockOrientation ) )
            {
                Lua[ "Map.BlockOrientation." + sName ] = Enum.Parse( pBlockOrientation, sName );
            }

            // Pushed as a byte, the same type MapSetBlockAt takes for the block type.
            Lua["Map.EmptyBlockID"] = (byte)255;

            Lua.DoString( string.Format( aseedAssetNewSrc, "TileSet" ) );
            maLuaAssetNews[typeof( TileSet )] = Lua.GetFunction( "TileSet.New" );
            Lua.RegisterFunction( "TileSet.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.RegisterFunction( "TileSet.GetBlockTypeShape", this, thisType.GetMethod( "TileSetGetBlockTypeShape" ) );
            Lua.RegisterFunction( "TileSet.GetTileSize", this, thisType.GetMethod( "TileSetGetTileSize" ) );

            // Same enumeration for BlockShape, the type TileSetGetBlockTypeShape returns.
            Lua.NewTable( "TileSet.BlockShape" );
            Type pBlockShape = typeof( BlockShape );
            foreach ( string sName in Enum.GetNames( pBlockShape ) )
            {
                Lua[ "TileSet.BlockShape." + sName ] = Enum.Parse( pBlockShape, sName );
            }
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Scene" ) );
            maLuaAssetNews[typeof( Scene )] = Lua.GetFunction( "Scene.New" );
            Lua.RegisterFunction( "Scene.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Script" ) );
            maLuaAssetNews[typeof( Script )] = Lua.GetFunction( "Script.New" );
            Lua.RegisterFunction( "Script.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Document" ) );
            maLuaAssetNews[typeof( Document )] = Lua.GetFunction( "Document.New" );
            Lua.RegisterFunction( "Document.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );
                
            Lua.DoString( string.Format( aseedAssetNewSrc, "Sound" ) );
            // SoundInstance reuses the asset template. Its constructor is keyed by XNA's
            // SoundEffectInstance type, which is not a package asset, and SoundCreateInstance
            // wraps each new instance with it.
            Lua.DoString( string.Format( aseedAssetNewSrc, "SoundInstance" ) );
            maLuaAssetNews[typeof( Sound )] = Lua.GetFunction( "Sound.New" );
            maLuaAssetNews[typeof( SoundEffectInstance )] = Lua.GetFunction( "SoundInstance.New" );
            Lua.RegisterFunction( "Sound.GetPathInPackage", this, thisType.GetMethod( "GetAssetPathInPackage" ) );

            // Sound.Play starts the decoded effect directly. Sound.CreateInstance returns a
            // SoundInstance that can be controlled afterwards.
            Lua.RegisterFunction( "Sound.Play", this, thisType.GetMethod( "SoundPlay" ) );
            Lua.RegisterFunction( "Sound.CreateInstance", this, thisType.GetMethod( "SoundCreateInstance" ) );
                
            Lua.RegisterFunction( "SoundInstance.Play", this, thisType.GetMethod( "SoundInstancePlay" ) );
            Lua.RegisterFunction( "SoundInstance.Stop", this, thisType.GetMethod( "SoundInstanceStop" ) );
            Lua.RegisterFunction( "SoundInstance.Pause", this, thisType.GetMethod( "SoundInstancePause" ) );
            Lua.RegisterFunction( "SoundInstance.Resume", this, thisType.GetMethod( "SoundInstanceResume" ) );

            Lua.RegisterFunction( "SoundInstance.SetVolume", this, thisType.GetMethod( "SoundInstanceSetVolume" ) );
            Lua.RegisterFunction( "SoundInstance.GetVolume", this, thisType.GetMethod( "SoundInstanceGetVolume" ) );
            Lua.RegisterFunction( "SoundInstance.SetPitch", this, thisType.GetMethod( "SoundInstanceSetPitch" ) );
            Lua.RegisterFunction( "SoundInstance.GetPitch", this, thisType.GetMethod( "SoundInstanceGetPitch" ) );
            Lua.RegisterFunction( "SoundInstance.SetPan", this, thisType.GetMethod( "SoundInstanceSetPan" ) );
            Lua.RegisterFunction( "SoundInstance.GetPan", this, thisType.GetMethod( "SoundInstanceGetPan" ) );
            Lua.RegisterFunction( "SoundInstance.SetLoop", this, thisType.GetMethod( "SoundInstanceSetLoop" ) );
            Lua.RegisterFunction( "SoundInstance.GetLoop", this, thisType.GetMethod( "SoundInstanceGetLoop" ) );

            Lua.RegisterFunction( "SoundInstance.GetState", this, thisType.GetMethod( "SoundInstanceGetState" ) );
            Lua.NewTable( "SoundInstance.State" );
            // XNA SoundState values, comparable with what SoundInstance:GetState returns.
            Lua["SoundInstance.State.Playing"] = SoundState.Playing;
            Lua["SoundInstance.State.Paused"] = SoundState.Paused;
            Lua["SoundInstance.State.Stopped"] = SoundState.Stopped;

            Lua.DoString( string.Format( aseedAssetNewSrc, "Font" ) );
            // Font gets a class and constructor but no methods of its own. Scripts pass its tables
            // to TextRenderer's SetFont and get them back from GetFont.
            maLuaAssetNews[typeof( Font )] = Lua.GetFunction( "Font.New" );
        }

        /// <summary>
        /// GameObject wrappers hold only inner. Unlike asset tables, their New does not give each
        /// instance its own __index.
        /// </summary>
        private void SetupGameObjectAPI()
        {
            Type thisType = GetType();
                
            Lua.DoString( @"GameObject = {}
GameObject.__index = GameObject

function GameObject:New(inner)
    return setmetatable({ inner = inner }, GameObject)
end

" );
            mLuaGameObjectNew = Lua.GetFunction( "GameObject.New" );
            Lua.RegisterFunction( "GameObject.GetName", this, thisType.GetMethod( "GameObjectGetName" ) );
            Lua.RegisterFunction( "GameObject.SetName", this, thisType.GetMethod( "GameObjectSetName" ) );
            Lua.RegisterFunction( "GameObject.CreateComponent", this, thisType.GetMethod( "GameObjectCreateComponent" ) );
            Lua.RegisterFunction( "GameObject.CreateScriptedBehavior", this, thisType.GetMethod( "GameObjectCreateScriptedBehavior" ) );
            Lua.RegisterFunction( "GameObject.GetComponent", this, thisType.GetMethod( "GameObjectGetComponent" ) );
            // From API version 4, GetScriptedBehavior takes a script asset table. Older packages
            // keep GetScriptedBehavior taking a script name string and reach the asset-table form
            // as GetScriptedBehaviorByScript.
            if ( GameInstance.Game.GamePackage.ScriptAPIVersion >= 4 )
            {
                Lua.RegisterFunction( "GameObject.GetScriptedBehavior", this, thisType.GetMethod( "GameObjectGetScriptedBehavior" ) );
            }
            else
            {
                Lua.RegisterFunction( "GameObject.GetScriptedBehavior", this, thisType.GetMethod( "GameObjectGetScriptedBehaviorByScriptName" ) );
                Lua.RegisterFunction( "GameObject.GetScriptedBehaviorByScript", this, thisType.GetMethod( "GameObjectGetScriptedBehavior" ) );
            }
            Lua.RegisterFunction( "GameObject.SetParent", this, thisType.GetMethod( "GameObjectSetParent" ) );
            Lua.RegisterFunction( "GameObject.GetParent", this, thisType.GetMethod( "GameObjectGetParent" ) );
            Lua.RegisterFunction( "GameObject.FindChild", this, thisType.GetMethod( "GameObjectFindChild" ) );
            Lua.RegisterFunction( "GameObject.GetChildren", this, thisType.GetMethod( "GameObjectGetChildren" ) );
            Lua.RegisterFunction( "GameObject.SendMessage", this, thisType.GetMethod( "GameObjectSendMessage" ) );
        }

        /// <summary>
        /// Each component class's New stores the engine component and the owning GameObject's Lua
        /// table. SetupLuaComponent supplies both.
        /// </summary>
        private void SetupComponentsAPI()
        {
            Type thisType = GetType();
                
            // Transform Component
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
            // Transform:LookAt derives yaw from the horizontal offset of this Transform from the
            // target, and pitch from the height difference over the horizontal distance. From
            // (0,0,0) toward (0,10,-10): diffX 0 and diffZ 10 give yaw atan2(0,10) = 0.
            // planeDistance is 10, so pitch is -atan2(-10,10) = 45. SetEulerAngles then receives
            // Vector3(45, 0, 0).
            LuaComponentNews[typeof( Transform )] = Lua.GetFunction( "Transform.New" );
            // Before API version 1, setters and movers bind to the *XYZ variants that take three
            // numbers. Later packages take a Vector3 table. For example, version 0 maps
            // Transform.SetPosition to TransformSetPositionXYZ.
            string xyz = GameInstance.Game.GamePackage.ScriptAPIVersion < 1 ? "XYZ" : string.Empty;
            // Before API version 2, Rotate and RotateLocal take Euler angles. From version 2 they
            // take quaternions, and the Euler forms are named RotateEulerAngles and
            // RotateLocalEulerAngles.
            bool transformRotateLocal = GameInstance.Game.GamePackage.ScriptAPIVersion < 2;
            Lua.RegisterFunction( "Transform.SetPosition", this, thisType.GetMethod( "TransformSetPosition" + xyz ) );
            Lua.RegisterFunction( "Transform.SetLocalPosition", this, thisType.GetMethod( "TransformSetLocalPosition" + xyz ) );
            Lua.RegisterFunction( "Transform.SetEulerAngles", this, thisType.GetMethod( "TransformSetEulerAngles" + xyz ) );
            Lua.RegisterFunction( "Transform.SetLocalEulerAngles", this, thisType.GetMethod( "TransformSetLocalEulerAngles" + xyz ) );
            // Orientation setters and all getters have no XYZ form, so they are registered under
            // the same method for every version.
            Lua.RegisterFunction( "Transform.SetOrientation", this, thisType.GetMethod( "TransformSetOrientation" ) );
            Lua.RegisterFunction( "Transform.SetLocalOrientation", this, thisType.GetMethod( "TransformSetLocalOrientation" ) );
            Lua.RegisterFunction( "Transform.SetLocalScale", this, thisType.GetMethod( "TransformSetLocalScale" + xyz ) );
            Lua.RegisterFunction( "Transform.GetPosition", this, thisType.GetMethod( "TransformGetPosition" ) );
            Lua.RegisterFunction( "Transform.GetLocalPosition", this, thisType.GetMethod( "TransformGetLocalPosition" ) );
            Lua.RegisterFunction( "Transform.GetEulerAngles", this, thisType.GetMethod( "TransformGetEulerAngles" ) );
            Lua.RegisterFunction( "Transform.GetLocalEulerAngles", this, thisType.GetMethod( "TransformGetLocalEulerAngles" ) );
            Lua.RegisterFunction( "Transform.GetOrientation", this, thisType.GetMethod( "TransformGetOrientation" ) );
            Lua.RegisterFunction( "Transform.GetLocalOrientation", this, thisType.GetMethod( "TransformGetLocalOrientation" ) );
            Lua.RegisterFunction( "Transform.GetLocalScale", this, thisType.GetMethod( "TransformGetLocalScale" ) );
            Lua.RegisterFunction( "Transform.Move", this, thisType.GetMethod( "TransformMove" + xyz ) );
            Lua.RegisterFunction( "Transform.MoveLocal", this, thisType.GetMethod( "TransformMoveLocal" + xyz ) );
            Lua.RegisterFunction( "Transform.MoveOriented", this, thisType.GetMethod( "TransformMoveOriented" + xyz ) );
            if ( transformRotateLocal )
            {
                // With xyz empty this resolves to the Euler variant taking a Vector3 table. With
                // "XYZ" it resolves to the three-number variant.
                Lua.RegisterFunction( "Transform.Rotate", this, thisType.GetMethod( "TransformRotateEulerAngles" + xyz ) );
                Lua.RegisterFunction( "Transform.RotateLocal", this, thisType.GetMethod( "TransformRotateLocalEulerAngles" + xyz ) );
            }
            else
            {
                Lua.RegisterFunction( "Transform.RotateEulerAngles", this, thisType.GetMethod( "TransformRotateEulerAngles" ) );
                Lua.RegisterFunction( "Transform.RotateLocalEulerAngles", this, thisType.GetMethod( "TransformRotateLocalEulerAngles" ) );
                Lua.RegisterFunction( "Transform.Rotate", this, thisType.GetMethod( "TransformRotate" ) );
                Lua.RegisterFunction( "Transform.RotateLocal", this, thisType.GetMethod( "TransformRotateLocal" ) );
            }
                
            // Camera Component
            Lua.DoString( @"Camera = {}
Camera.__index = Camera

function Camera:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, Camera)
end

" );
            // Projection settings live on ActualCamera, while the viewport rectangle is stored on
            // the Camera component itself.
            LuaComponentNews[typeof( Camera )] = Lua.GetFunction( "Camera.New" );
            Lua.RegisterFunction( "Camera.SetProjectionMode", this, thisType.GetMethod( "CameraSetProjectionMode" ) );
            Lua.RegisterFunction( "Camera.SetFOV", this, thisType.GetMethod( "CameraSetFOV" ) );
            Lua.RegisterFunction( "Camera.SetOrthographicScale", this, thisType.GetMethod( "CameraSetOrthographicScale" ) );
            Lua.RegisterFunction( "Camera.SetRenderViewportPosition", this, thisType.GetMethod( "CameraSetRenderViewportPosition" ) );
            Lua.RegisterFunction( "Camera.SetRenderViewportSize", this, thisType.GetMethod( "CameraSetRenderViewportSize" ) );
            Lua.RegisterFunction( "Camera.GetProjectionMode", this, thisType.GetMethod( "CameraGetProjectionMode" ) );
            Lua.RegisterFunction( "Camera.GetFOV", this, thisType.GetMethod( "CameraGetFOV" ) );
            Lua.RegisterFunction( "Camera.GetOrthographicScale", this, thisType.GetMethod( "CameraGetOrthographicScale" ) );
            Lua.RegisterFunction( "Camera.GetRenderViewportPosition", this, thisType.GetMethod( "CameraGetRenderViewportPosition" ) );
            Lua.RegisterFunction( "Camera.GetRenderViewportSize", this, thisType.GetMethod( "CameraGetRenderViewportSize" ) );
            Lua.RegisterFunction( "Camera.CreateRay", this, thisType.GetMethod( "CameraCreateRay" ) );

            Lua.NewTable( "Camera.ProjectionMode" );
            // Values of the project-data Camera enum, matching CameraSetProjectionMode's parameter
            // type.
            Lua["Camera.ProjectionMode.Perspective"] = CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode.Perspective;
            Lua["Camera.ProjectionMode.Orthographic"] = CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode.Orthographic;

            // ModelRenderer Component
            Lua.DoString( @"ModelRenderer = {}
ModelRenderer.__index = ModelRenderer

function ModelRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, ModelRenderer)
end

" );
            LuaComponentNews[typeof( ModelRenderer )] = Lua.GetFunction( "ModelRenderer.New" );
            Lua.RegisterFunction( "ModelRenderer.SetAnimation", this, thisType.GetMethod( "ModelRendererSetAnimation" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimation", this, thisType.GetMethod( "ModelRendererGetAnimation" ) );
            Lua.RegisterFunction( "ModelRenderer.StartAnimationPlayback", this, thisType.GetMethod( "ModelRendererStartAnimationPlayback" ) );
            Lua.RegisterFunction( "ModelRenderer.StopAnimationPlayback", this, thisType.GetMethod( "ModelRendererStopAnimationPlayback" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimationTime", this, thisType.GetMethod( "ModelRendererGetAnimationTime" ) );
            Lua.RegisterFunction( "ModelRenderer.SetAnimationTime", this, thisType.GetMethod( "ModelRendererSetAnimationTime" ) );
            Lua.RegisterFunction( "ModelRenderer.GetAnimationDuration", this, thisType.GetMethod( "ModelRendererGetAnimationDuration" ) );
            Lua.RegisterFunction( "ModelRenderer.IsAnimationPlaying", this, thisType.GetMethod( "ModelRendererIsAnimationPlaying" ) );
            Lua.RegisterFunction( "ModelRenderer.GetOpacity", this, thisType.GetMethod( "ModelRendererGetOpacity" ) );
            Lua.RegisterFunction( "ModelRenderer.SetOpacity", this, thisType.GetMethod( "ModelRendererSetOpacity" ) );
            Lua.RegisterFunction( "ModelRenderer.GetModel", this, thisType.GetMethod( "ModelRendererGetModel" ) );
            Lua.RegisterFunction( "ModelRenderer.SetModel", this, thisType.GetMethod( "ModelRendererSetModel" ) );
            // Returns the world placement of a named model block, computed in
            // ModelRendererGetBlockTransform.
            Lua.RegisterFunction( "ModelRenderer.GetBlockTransform", this, thisType.GetMethod( "ModelRendererGetBlockTransform" ) );

            // MapRenderer Component
            Lua.DoString( @"MapRenderer = {}
MapRenderer.__index = MapRenderer

function MapRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, MapRenderer)
end

" );
            LuaComponentNews[typeof( MapRenderer )] = Lua.GetFunction( "MapRenderer.New" );
            Lua.RegisterFunction( "MapRenderer.GetOpacity", this, thisType.GetMethod( "MapRendererGetOpacity" ) );
            Lua.RegisterFunction( "MapRenderer.SetOpacity", this, thisType.GetMethod( "MapRendererSetOpacity" ) );
            Lua.RegisterFunction( "MapRenderer.GetMap", this, thisType.GetMethod( "MapRendererGetMap" ) );
            Lua.RegisterFunction( "MapRenderer.SetMap", this, thisType.GetMethod( "MapRendererSetMap" ) );
            Lua.RegisterFunction( "MapRenderer.GetTileSet", this, thisType.GetMethod( "MapRendererGetTileSet" ) );
            // Tile sets can be swapped independently of the map, or together with it through
            // SetMap.
            Lua.RegisterFunction( "MapRenderer.SetTileSet", this, thisType.GetMethod( "MapRendererSetTileSet" ) );

            // TextRenderer Component
            Lua.DoString( @"TextRenderer = {}
TextRenderer.__index = TextRenderer

function TextRenderer:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, TextRenderer)
end

" );
            LuaComponentNews[typeof( TextRenderer )] = Lua.GetFunction( "TextRenderer.New" );
            Lua.RegisterFunction( "TextRenderer.GetFont", this, thisType.GetMethod( "TextRendererGetFont" ) );
            Lua.RegisterFunction( "TextRenderer.SetFont", this, thisType.GetMethod( "TextRendererSetFont" ) );
            Lua.RegisterFunction( "TextRenderer.GetText", this, thisType.GetMethod( "TextRendererGetText" ) );
            Lua.RegisterFunction( "TextRenderer.SetText", this, thisType.GetMethod( "TextRendererSetText" ) );
            Lua.RegisterFunction( "TextRenderer.GetAlignment", this, thisType.GetMethod( "TextRendererGetAlignment" ) );
            Lua.RegisterFunction( "TextRenderer.SetAlignment", this, thisType.GetMethod( "TextRendererSetAlignment" ) );
            Lua.RegisterFunction( "TextRenderer.GetOpacity", this, thisType.GetMethod( "TextRendererGetOpacity" ) );
            Lua.RegisterFunction( "TextRenderer.SetOpacity", this, thisType.GetMethod( "TextRendererSetOpacity" ) );
            Lua.RegisterFunction( "TextRenderer.GetTextWidth", this, thisType.GetMethod( "TextRendererGetTextWidth" ) );

            Lua.NewTable( "TextRenderer.Alignment" );
            // Values of the renderer's TextAlignment enum, matching the parameter of
            // TextRendererSetAlignment.
            Lua["TextRenderer.Alignment.Left"] = TextAlignment.Left;
            Lua["TextRenderer.Alignment.Center"] = TextAlignment.Center;
            Lua["TextRenderer.Alignment.Right"] = TextAlignment.Right;
                
            // ScriptedBehavior Component
            Lua.DoString( @"ScriptedBehavior = {}
ScriptedBehavior.__index = ScriptedBehavior

function ScriptedBehavior:New(inner, gameObject, behavior)
    return setmetatable({ inner = inner, gameObject = gameObject }, behavior)
end

" );
            // ScriptedBehavior.New uses its third argument as the metatable instead of
            // ScriptedBehavior. An instance therefore gets its methods from the table passed in,
            // such as a script's asset table.
            LuaComponentNews[typeof( ScriptedBehavior )] = Lua.GetFunction( "ScriptedBehavior.New" );

            // Physics Component
            Lua.DoString( @"Physics = {}
Physics.__index = Physics

function Physics:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, Physics)
end

" );
            LuaComponentNews[typeof( Physics )] = Lua.GetFunction( "Physics.New" );
            Lua.RegisterFunction( "Physics.SetBodyType", this, thisType.GetMethod( "PhysicsSetBodyType" ) );

            Lua.NewTable( "Physics.BodyType" );
            // Project-data body types, matching PhysicsSetBodyType's parameter.
            Lua["Physics.BodyType.Dynamic"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Dynamic;
            Lua["Physics.BodyType.Static"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Static;
            Lua["Physics.BodyType.Kinematic"] = CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType.Kinematic;

            Lua.RegisterFunction( "Physics.SetMass", this, thisType.GetMethod( "PhysicsSetMass" ) );
            Lua.RegisterFunction( "Physics.SetFreezePosition", this, thisType.GetMethod( "PhysicsSetFreezePosition" ) );
            Lua.RegisterFunction( "Physics.SetFreezeRotation", this, thisType.GetMethod( "PhysicsSetFreezeRotation" ) );
            Lua.RegisterFunction( "Physics.SetupAsBox", this, thisType.GetMethod( "PhysicsSetupAsBox" ) );
            Lua.RegisterFunction( "Physics.SetupAsSphere", this, thisType.GetMethod( "PhysicsSetupAsSphere" ) );
            Lua.RegisterFunction( "Physics.SetupAsCapsule", this, thisType.GetMethod( "PhysicsSetupAsCapsule" ) );
            Lua.RegisterFunction( "Physics.SetupAsMap", this, thisType.GetMethod( "PhysicsSetupAsMap" ) );
            // Teleport and WarpPosition are both backed by PhysicsWarpPosition.
            Lua.RegisterFunction( "Physics.Teleport", this, thisType.GetMethod( "PhysicsWarpPosition" ) ); // backwards compatibility
            Lua.RegisterFunction( "Physics.WarpPosition", this, thisType.GetMethod( "PhysicsWarpPosition" ) );
            Lua.RegisterFunction( "Physics.OffsetPosition", this, thisType.GetMethod( "PhysicsOffsetPosition" ) );
            Lua.RegisterFunction( "Physics.OffsetPositionOriented", this, thisType.GetMethod( "PhysicsOffsetPositionOriented" ) );
            Lua.RegisterFunction( "Physics.WarpEulerAngles", this, thisType.GetMethod( "PhysicsWarpEulerAngles" ) );
            Lua.RegisterFunction( "Physics.WarpOrientation", this, thisType.GetMethod( "PhysicsWarpOrientation" ) );
            Lua.RegisterFunction( "Physics.OffsetEulerAngles", this, thisType.GetMethod( "PhysicsOffsetEulerAngles" ) );
            Lua.RegisterFunction( "Physics.OffsetOrientation", this, thisType.GetMethod( "PhysicsOffsetOrientation" ) );
            Lua.RegisterFunction( "Physics.GetLinearVelocity", this, thisType.GetMethod( "PhysicsGetLinearVelocity" ) );
            Lua.RegisterFunction( "Physics.SetLinearVelocity", this, thisType.GetMethod( "PhysicsSetLinearVelocity" ) );
            Lua.RegisterFunction( "Physics.GetAngularVelocity", this, thisType.GetMethod( "PhysicsGetAngularVelocity" ) );
            Lua.RegisterFunction( "Physics.SetAngularVelocity", this, thisType.GetMethod( "PhysicsSetAngularVelocity" ) );
            Lua.RegisterFunction( "Physics.ApplyForce", this, thisType.GetMethod( "PhysicsApplyForce" ) );
            Lua.RegisterFunction( "Physics.ApplyImpulse", this, thisType.GetMethod( "PhysicsApplyImpulse" ) );
            Lua.RegisterFunction( "Physics.ApplyTorque", this, thisType.GetMethod( "PhysicsApplyTorque" ) );
            Lua.RegisterFunction( "Physics.ApplyTorqueImpulse", this, thisType.GetMethod( "PhysicsApplyTorqueImpulse" ) );
            Lua.RegisterFunction( "Physics.GetFriction", this, thisType.GetMethod( "PhysicsGetFriction" ) );
            Lua.RegisterFunction( "Physics.SetFriction", this, thisType.GetMethod( "PhysicsSetFriction" ) );
            Lua.RegisterFunction( "Physics.GetAnisotropicFriction", this, thisType.GetMethod( "PhysicsGetAnisotropicFriction" ) );
            Lua.RegisterFunction( "Physics.SetAnisotropicFriction", this, thisType.GetMethod( "PhysicsSetAnisotropicFriction" ) );
            Lua.RegisterFunction( "Physics.CreateHingeJoint", this, thisType.GetMethod( "PhysicsCreateHingeJoint" ) );

            // NetworkSync Component
            Lua.DoString( @"NetworkSync = {}
NetworkSync.__index = NetworkSync

function NetworkSync:New(inner, gameObject)
    return setmetatable({ inner = inner, gameObject = gameObject }, NetworkSync)
end

" );
            // NetworkSync tables must be set up with an id before either send method works.
            LuaComponentNews[typeof( NetworkSync )] = Lua.GetFunction( "NetworkSync.New" );
            Lua.RegisterFunction( "NetworkSync.Setup", this, thisType.GetMethod( "NetworkSyncSetup" ) );
            Lua.RegisterFunction( "NetworkSync.SendMessageToServer", this, thisType.GetMethod( "NetworkSyncSendMessageToServer" ) );
            Lua.RegisterFunction( "NetworkSync.SendMessageToPlayers", this, thisType.GetMethod( "NetworkSyncSendMessageToPlayers" ) );
        }

        /// <summary>
        /// Wraps an engine GameObject in a new Lua GameObject table. GameObject.New never reads
        /// self, so passing null is enough.
        /// </summary>
        internal LuaTable SetupLuaGameObject( GameObject _obj )
        {
            return mLuaGameObjectNew.Call( null, _obj )[0] as LuaTable;
        }

        /// <summary>
        /// Picks the Lua constructor by the component's exact runtime type and passes the owner's
        /// LuaSelf, so the owning GameObject must already have its Lua table. A type missing from
        /// LuaComponentNews throws KeyNotFoundException.
        /// </summary>
        internal LuaTable SetupLuaComponent( Components.Component _component )
        {
            var type = _component.GetType();
            return LuaComponentNews[type].Call( null, _component, _component.GameObject.LuaSelf )[0] as LuaTable;
        }

        /// <summary>
        /// Reads x, y and z as Lua numbers (doubles), narrows them to float, then disposes the
        /// table reference, so callers must not touch _vLua afterwards. A missing or non-number
        /// field makes the cast throw.
        /// </summary>
        internal Vector3 UnpackLuaVector3( LuaTable _vLua )
        {
            var vRet = new Vector3(
                (float)(double)_vLua[ "x" ],
                (float)(double)_vLua[ "y" ],
                (float)(double)_vLua[ "z" ] );
            _vLua.Dispose();
            return vRet;
        }

        /// <summary>
        /// Builds a Lua Vector3 with the cached Vector3.New. IsOrphaned defaults to true for values
        /// handed straight back to Lua. Callers pass false when they store the table inside another
        /// Lua table and dispose their reference right after, as CreateLuaRay and
        /// ModelRendererGetBlockTransform do.
        /// </summary>
        internal LuaTable CreateLuaVector3( Vector3 _v, bool _bIsOrphaned = true )
        {
            LuaTable luaVector3 = (LuaTable)mLuaVector3New.Call( null, _v.X, _v.Y, _v.Z )[0];
            luaVector3.IsOrphaned = _bIsOrphaned;
            return luaVector3;
        }

        /// <summary>
        /// Same as UnpackLuaVector3 with a fourth field, w, and the same disposal rule.
        /// </summary>
        internal Quaternion UnpackLuaQuaternion( LuaTable _qLua )
        {
            var vRet = new Quaternion(
                (float)(double)_qLua[ "x" ],
                (float)(double)_qLua[ "y" ],
                (float)(double)_qLua[ "z" ],
                (float)(double)_qLua[ "w" ] );
            _qLua.Dispose();
            return vRet;
        }

        /// <summary>
        /// Quaternion counterpart of CreateLuaVector3, built with the cached Quaternion.New.
        /// </summary>
        internal LuaTable CreateLuaQuaternion( Quaternion _q, bool _bIsOrphaned = true )
        {
            LuaTable luaQuaternion = (LuaTable)mLuaQuaternionNew.Call( null, _q.X, _q.Y, _q.Z, _q.W )[0];
            luaQuaternion.IsOrphaned = _bIsOrphaned;
            return luaQuaternion;
        }

        /// <summary>
        /// Builds non-orphaned position and direction vectors, hands them to Ray.New, then disposes
        /// the .NET references to them.
        /// </summary>
        internal LuaTable CreateLuaRay( Ray _r, bool _bIsOrphaned = true )
        {
            var luaPosition = CreateLuaVector3( _r.Position, false );
            var luaDirection = CreateLuaVector3( _r.Direction, false );
            var luaRay = (LuaTable)mLuaRayNew.Call( null, luaPosition, luaDirection )[0];
            luaPosition.Dispose();
            luaDirection.Dispose();
            luaRay.IsOrphaned = _bIsOrphaned;
            return luaRay;
        }

        /// <summary>
        /// Only records the scene id. Nothing is loaded here, and SceneIdToLoad keeps the latest
        /// request until Reset. Calling it twice keeps only the second scene.
        /// </summary>
        public void LoadScene( LuaTable _sceneToLoad )
        {
            var pScene = (Scene)_sceneToLoad["inner"];
            _sceneToLoad.Dispose();
            SceneIdToLoad = pScene.Id;
        }

        /// <summary>
        /// Adds a copy of a scene's node tree to the running game, either under _parentGameObject
        /// or at root level. It returns the single root's table when the scene has exactly one root
        /// node, otherwise nil.
        /// </summary>
        public LuaTable AppendScene( LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            var scene = (Scene)_sceneToInstantiate["inner"];
            _sceneToInstantiate.Dispose();

            // ushort.MaxValue is the "no parent" id throughout this class.
            ushort nParentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                nParentNodeId = ((GameObject)_parentGameObject["inner"]).NodeId;
                _parentGameObject.Dispose();
            }

            // Maps scene node ids to the new runtime ids. Seeding MaxValue with the target parent
            // attaches scene roots, whose ParentNodeId is MaxValue, to that parent. For example,
            // scene root 0 with child 1 becomes runtime ids a and b, with a under the given parent
            // and b under a.
            Dictionary<ushort, ushort> aNodeMappings = new Dictionary<ushort, ushort>();
            aNodeMappings[ushort.MaxValue] = nParentNodeId;
            var lNewGameObjects = new List<GameObject>();

            // The lookup of _node.ParentNodeId needs Walk to reach every parent before its
            // children. Otherwise the dictionary indexer throws KeyNotFoundException.
            scene.NodeTree.Walk( _node =>
                {
                    var nGameObjectNodeId = GameInstance.NodeTree.GenerateNextNodeId();
                    aNodeMappings[_node.NodeId] = nGameObjectNodeId;

                    GameObject pObj = new GameObject( GameInstance, nGameObjectNodeId,
                        aNodeMappings[_node.ParentNodeId], _node.Name );
                    GameInstance.NodeTree.AddNode( pObj );

                    lNewGameObjects.Add( pObj );

                    // Each scene component is a schema object. Components.Component.Instances
                    // gives its runtime type, which must have a constructor taking (GameObject,
                    // schema type). Each new component is queued to be started.
                    foreach ( var component in _node.AllComponents )
                    {
                        var type = component.GetType();
                        var instanceType = Components.Component.Instances[type];
                        var instance = (Components.Component)instanceType.GetConstructor(
                            new Type[] { typeof( GameObject ), type } ).Invoke( new object[] { pObj, component } );
                        pObj.AddComponent( instance );
                        GameInstance.MarkComponentToBeStarted( instance );
                    }
                } );

            // Awake runs only after the whole tree and all components exist, so an Awake can look
            // up siblings and children created by the same call.
            foreach ( var obj in lNewGameObjects )
            {
                obj.Awake();
            }

            // lNewGameObjects[0] is the first node walked, taken here as the single root.
            return scene.NodeTree.RootNodes.Count == 1 ?
                lNewGameObjects[0].LuaSelf :
                null;
        }

        /// <summary>
        /// Same copy as AppendScene, but under a new game object named _strName with a default
        /// Transform. The scene's roots become its children, and that object's table is returned
        /// whatever the number of roots.
        /// </summary>
        public LuaTable Instantiate( string _strName, LuaTable _sceneToInstantiate, LuaTable _parentGameObject = null )
        {
            var scene = (Scene)_sceneToInstantiate["inner"];
            _sceneToInstantiate.Dispose();

            ushort nParentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                nParentNodeId = ((GameObject)_parentGameObject["inner"]).NodeId;
                _parentGameObject.Dispose();
            }

            // The embedding object takes the requested parent, and the mapping below points the
            // scene roots at it.
            GameObject pEmbeddingObj = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), nParentNodeId, _strName );
            pEmbeddingObj.AddComponent( new Components.Transform( pEmbeddingObj, new CraftStudioCommon.ProjectData.Components.Transform() ) );
            GameInstance.NodeTree.AddNode( pEmbeddingObj );

            Dictionary<ushort, ushort> aNodeMappings = new Dictionary<ushort, ushort>();
            aNodeMappings[ushort.MaxValue] = pEmbeddingObj.NodeId;
            var lNewGameObjects = new List<GameObject>();
            lNewGameObjects.Add( pEmbeddingObj );

            scene.NodeTree.Walk( _node =>
                {
                    var nGameObjectNodeId = GameInstance.NodeTree.GenerateNextNodeId();
                    aNodeMappings[_node.NodeId] = nGameObjectNodeId;

                    GameObject pObj = new GameObject( GameInstance, nGameObjectNodeId,
                        aNodeMappings[_node.ParentNodeId], _node.Name );
                    GameInstance.NodeTree.AddNode( pObj );

                    lNewGameObjects.Add( pObj );

                    foreach ( var component in _node.AllComponents )
                    {
                        var type = component.GetType();
                        var instanceType = Components.Component.Instances[type];
                        var instance = (Components.Component)instanceType.GetConstructor(
                            new Type[] { typeof( GameObject ), type } ).Invoke( new object[] { pObj, component } );
                        pObj.AddComponent( instance );
                        GameInstance.MarkComponentToBeStarted( instance );
                    }
                } );

            // The embedding object is awakened together with the copied objects, and first.
            foreach ( var obj in lNewGameObjects )
            {
                obj.Awake();
            }

            return pEmbeddingObj.LuaSelf;
        }

        /// <summary>
        /// Dispatches on what inner holds. Game objects and components are only marked for
        /// destruction and remain until GameInstance processes the marks. Non-package assets are
        /// removed from LuaAssets. A table whose inner is none of these is only disposed.
        /// </summary>
        public void Destroy( LuaTable _obj )
        {
            // A nil argument from Lua arrives as null.
            if ( _obj == null )
            {
                throw new CraftStudioRuntimeException( "CraftStudio.Destroy called on nil" );
            }
            else if ( _obj["inner"] is GameObject )
            {
                GameObject pObj = (GameObject)_obj["inner"];
                    
                GameInstance.MarkGameObjectForDestruction( pObj );
            }
            else if ( _obj["inner"] is Components.Component )
            {
                Components.Component pComponent = (Components.Component)_obj["inner"];
                // Every game object keeps its Transform, so destroying one is refused.
                if ( pComponent is Transform )
                {
                    throw new CraftStudioRuntimeException( "Cannot destroy component of type Transform" );
                }
                else
                {
                    GameInstance.MarkComponentForDestruction( pComponent );
                }
            }
            else if ( _obj["inner"] is Asset )
            {
                Asset pAssetInPackage = (Asset)_obj["inner"];
                // Assets present in the package are refused. Other assets, such as maps loaded
                // through MapLoadFromPackage, are dropped from LuaAssets.
                if ( GameInstance.Game.GamePackage.Assets.ContainsKey( pAssetInPackage.Id ) )
                {
                    throw new CraftStudioRuntimeException( "Cannot destroy asset from package. Only dynamically-loaded assets can be destroyed" );
                }
                else
                {
                    LuaAssets.Remove( pAssetInPackage.Id );
                }
            }
            _obj.Dispose();
        }

        /// <summary>
        /// Creates an empty named object with a default Transform that is queued to start. The
        /// object is added to the tree and awakened before its Lua table is returned.
        /// </summary>
        public LuaTable CreateGameObject( string _strName, LuaTable _parentGameObject = null )
        {
            ushort nParentNodeId = ushort.MaxValue;
            if ( _parentGameObject != null )
            {
                nParentNodeId = ((GameObject)_parentGameObject["inner"]).NodeId;
                _parentGameObject.Dispose();
            }

            GameObject pObj = new GameObject( GameInstance, GameInstance.NodeTree.GenerateNextNodeId(), nParentNodeId, _strName );

            var transform = new Components.Transform( pObj, new CraftStudioCommon.ProjectData.Components.Transform() );
            pObj.AddComponent( transform );
            GameInstance.MarkComponentToBeStarted( transform );
            GameInstance.NodeTree.AddNode( pObj );
            pObj.Awake();
            
            return pObj.LuaSelf;
        }
        
        /// <summary>
        /// Searches all nodes in NodesById for an exact name match and returns the first one found,
        /// or nil. With duplicate names, which object is returned follows the dictionary's
        /// enumeration order.
        /// </summary>
        public LuaTable FindGameObject( string _strName )
        {
            var obj = GameInstance.NodeTree.NodesById.Values.FirstOrDefault( ( GameObject x ) => x.Name == _strName );
            if ( obj != null )
            {
                return obj.LuaSelf;
            }
            return null;
        }
        
        /// <summary>
        /// Finds the asset whose full name equals _strAssetFQName and, when _strAssetTypeName is
        /// given, whose runtime type name also matches, for example "Model". First throws when
        /// nothing matches, and the catch turns that into nil.
        /// </summary>
        public LuaTable FindAsset( string _strAssetFQName, string _strAssetTypeName = "" )
        {
            ushort targetAssetId;
            try
            {
                var p = GameInstance.Game.GamePackage.AssetFQNames.First( ( KeyValuePair<ushort, string> x ) =>
                    x.Value == _strAssetFQName && ( _strAssetTypeName == string.Empty ||
                    GameInstance.Game.GamePackage.Assets[x.Key].GetType().Name == _strAssetTypeName ) );
                targetAssetId = p.Key;
            }
            catch
            {
                return null;
            }
            // Returns the stored wrapper, so repeated lookups give the same Lua table.
            return LuaAssets[targetAssetId];
        }

        public void Exit()
        {
            GameInstance.Game.Exit();
        }
        
        /// <summary>
        /// Moves the world-space ray into the renderer's local space with the inverse of the
        /// owner's global matrix: the origin with Transform, the direction with TransformNormal,
        /// which ignores translation. It hit-tests there and returns the distance with the hit
        /// normal as a second Lua result, or nil and nil on a miss.
        /// </summary>
        public float? RayIntersectsModelRenderer( LuaTable _luaRay, LuaTable _luaModelRenderer, out LuaTable _vLuaNormal )
        {
            // The ray's fields are unpacked, which disposes them, before the ray table itself is
            // disposed.
            var vOrigin = UnpackLuaVector3( (LuaTable)_luaRay[ "position" ] );
            var vDirection = UnpackLuaVector3( (LuaTable)_luaRay[ "direction" ] );
            _luaRay.Dispose();
            var pMdlRndr = (ModelRenderer)_luaModelRenderer[ "inner" ];
            _luaModelRenderer.Dispose();

            float fHitNear;
            Vector3 vHitNormal;

            var mtxInv = Matrix.Invert( pMdlRndr.GameObject.Transform.ComputeGlobalMatrix() );
            var ray = new Ray( Vector3.Transform( vOrigin, mtxInv ), Vector3.TransformNormal( vDirection, mtxInv ) );

            if ( pMdlRndr.Renderer.RayHitTest( ray, out fHitNear, out vHitNormal ) )
            {
                _vLuaNormal = CreateLuaVector3( vHitNormal );
                return fHitNear;
            }
            else
            {
                _vLuaNormal = null;
                return null;
            }
        }

        /// <summary>
        /// Same local-space test against a map renderer. On a hit it also returns the hit block and
        /// adjacent block positions as {x, y, z} tables.
        /// </summary>
        public float? RayIntersectsMapRenderer( LuaTable _luaRay, LuaTable _luaMapRenderer, out LuaTable _vLuaNormal, out LuaTable _vHitBlockLocation, out LuaTable _vAdjacentBlockLocation )
        {
            var vOrigin = UnpackLuaVector3( (LuaTable)_luaRay[ "position" ] );
            var vDirection = UnpackLuaVector3( (LuaTable)_luaRay[ "direction" ] );
            _luaRay.Dispose();
            var pMapRndr = (MapRenderer)_luaMapRenderer[ "inner" ];
            _luaMapRenderer.Dispose();

            float fHitNear;
            Vector3 vHitNormal;
            IntVector3 vHitBlockLocation, vAdjacentBlockLocation;

            var mtxInv = Matrix.Invert( pMapRndr.GameObject.Transform.ComputeGlobalMatrix() );
            var ray = new Ray( Vector3.Transform( vOrigin, mtxInv ), Vector3.TransformNormal( vDirection, mtxInv ) );

            if ( pMapRndr.Renderer.RayIntersects( ray, out vHitBlockLocation, out vAdjacentBlockLocation, out fHitNear, out vHitNormal ) )
            {
                _vLuaNormal = CreateLuaVector3( vHitNormal );
                // Subtracting Map.InitialBlockPosition turns internal block positions into script
                // coordinates. This is the inverse of the offset that MapGetBlockIDAt and
                // MapSetBlockAt add.
                vHitBlockLocation -= Map.InitialBlockPosition;
                vAdjacentBlockLocation -= Map.InitialBlockPosition;
                // Plain tables from Lua.NewTable with no metatable, so they carry none of the
                // Vector3 methods.
                _vHitBlockLocation = Lua.NewTable();
                _vHitBlockLocation["x"] = vHitBlockLocation.X;
                _vHitBlockLocation["y"] = vHitBlockLocation.Y;
                _vHitBlockLocation["z"] = vHitBlockLocation.Z;
                _vAdjacentBlockLocation = Lua.NewTable();
                _vAdjacentBlockLocation["x"] = vAdjacentBlockLocation.X;
                _vAdjacentBlockLocation["y"] = vAdjacentBlockLocation.Y;
                _vAdjacentBlockLocation["z"] = vAdjacentBlockLocation.Z;
                return fHitNear;
            }
            else
            {
                _vLuaNormal = null;
                _vHitBlockLocation = null;
                _vAdjacentBlockLocation = null;
                return null;
            }
        }

        /// <summary>
        /// Same local-space test as RayIntersectsModelRenderer, run against the TextRenderer's
        /// renderer.
        /// </summary>
        public float? RayIntersectsTextRenderer( LuaTable _luaRay, LuaTable _luaTextRenderer, out LuaTable _vLuaNormal )
        {
            var vOrigin = UnpackLuaVector3( (LuaTable)_luaRay[ "position" ] );
            var vDirection = UnpackLuaVector3( (LuaTable)_luaRay[ "direction" ] );
            _luaRay.Dispose();
            var pTxtRndr = (TextRenderer)_luaTextRenderer[ "inner" ];
            _luaTextRenderer.Dispose();

            float fHitNear;
            Vector3 vHitNormal;

            var mtxInv = Matrix.Invert( pTxtRndr.GameObject.Transform.ComputeGlobalMatrix() );
            var ray = new Ray( Vector3.Transform( vOrigin, mtxInv ), Vector3.TransformNormal( vDirection, mtxInv ) );

            if ( pTxtRndr.Renderer.RayHitTest( ray, out fHitNear, out vHitNormal ) )
            {
                _vLuaNormal = CreateLuaVector3( vHitNormal );
                return fHitNear;
            }
            else
            {
                _vLuaNormal = null;
                return null;
            }
        }

        public void ScreenSetFullScreen( bool _bFull )
        {
            // Takes effect immediately through ApplyChanges.
            GameInstance.Game.Graphics.IsFullScreen = _bFull;
            GameInstance.Game.Graphics.ApplyChanges();
        }

        /// <summary>
        /// Reports the current back buffer size in pixels as {x, y}, which can differ from the last
        /// preferred size that was requested.
        /// </summary>
        public LuaTable ScreenGetSize()
        {
            var table = Lua.NewTable();
            table["x"] = GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            table["y"] = GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            return table;
        }

        /// <summary>
        /// Sets the preferred back buffer size and applies it. ScreenGetSize reads the resulting
        /// back buffer afterwards.
        /// </summary>
        public void ScreenSetSize( int _iX, int _iY )
        {
            GameInstance.Game.Graphics.PreferredBackBufferWidth = _iX;
            GameInstance.Game.Graphics.PreferredBackBufferHeight = _iY;
            GameInstance.Game.Graphics.ApplyChanges();
        }

        public void ScreenSetResizable( bool _bResizable )
        {
            // Controls whether the player can resize the game window by hand.
            GameInstance.Game.Window.AllowUserResizing = _bResizable;
        }

        /// <summary>
        /// Looks up a named axis from the game's input settings. No check for an unknown name is
        /// made here.
        /// </summary>
        public float InputGetAxis(string _strAxisName)
        {
            return GameInstance.Input.Axes[_strAxisName].Value;
        }

        /// <summary>
        /// Button lookups below use the same by-name indexer as axes.
        /// </summary>
        public bool InputIsButtonDown(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].IsDown;
        }

        public bool InputWasButtonJustPressed(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].WasJustPressed;
        }

        public bool InputWasButtonJustReleased(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].WasJustReleased;
        }

        /// <summary>
        /// Ignored while the mouse is captured, so a visibility change made here only applies when
        /// the mouse is unlocked.
        /// </summary>
        public void InputSetMouseVisible( bool _bVisible )
        {
            if ( !GameInstance.Game.InputMgr.IsMouseCaptured )
            {
                GameInstance.Game.IsMouseVisible = _bVisible;
            }
        }

        /// <summary>
        /// Captures the mouse only when it is not already captured, so repeated calls do nothing
        /// extra.
        /// </summary>
        public void InputLockMouse()
        {
            if ( !GameInstance.Game.InputMgr.IsMouseCaptured )
            {
                GameInstance.Game.InputMgr.CaptureMouse();
            }
        }

        /// <summary>
        /// Releases the mouse only if it is captured.
        /// </summary>
        public void InputUnlockMouse()
        {
            if ( GameInstance.Game.InputMgr.IsMouseCaptured )
            {
                GameInstance.Game.InputMgr.ReleaseMouse();
            }
        }

        /// <summary>
        /// Current mouse position from InputMgr as {x, y}.
        /// </summary>
        public LuaTable InputGetMousePosition()
        {
            var table = Lua.NewTable();
            table["x"] = GameInstance.Game.InputMgr.MouseState.X;
            table["y"] = GameInstance.Game.InputMgr.MouseState.Y;
            return table;
        }

        /// <summary>
        /// Difference between the current and previous mouse states. For example, X at 120 now and
        /// 100 before gives x = 20.
        /// </summary>
        public LuaTable InputGetMouseDelta()
        {
            var table = Lua.NewTable();
            table["x"] = GameInstance.Game.InputMgr.MouseState.X - GameInstance.Game.InputMgr.PreviousMouseState.X;
            table["y"] = GameInstance.Game.InputMgr.MouseState.Y - GameInstance.Game.InputMgr.PreviousMouseState.Y;
            return table;
        }

        /// <summary>
        /// Replaces the text callback, disposing the old one first. Passing nil leaves no callback,
        /// and Update then makes no calls.
        /// </summary>
        public void InputOnTextEntered( LuaFunction _callback )
        {
            if ( mInputTextEnteredCallback != null )
            {
                mInputTextEnteredCallback.Dispose();
            }
            mInputTextEnteredCallback = _callback;
        }

        public void AudioSetMasterVolume( float _fVolume )
        {
            // XNA's SoundEffect.MasterVolume is global, so this affects every sound rather than
            // one instance.
            SoundEffect.MasterVolume = _fVolume;
        }

        public float AudioGetMasterVolume()
        {
            return SoundEffect.MasterVolume;
        }

        private void ResetServer()
        {
            GameInstance.ResetServer();
        }

        /// <summary>
        /// Disposes and clears the connect callback before GameInstance resets the client.
        /// </summary>
        private void ResetClient()
        {
            if ( mNetworkConnectedCallback != null )
            {
                mNetworkConnectedCallback.Dispose();
                mNetworkConnectedCallback = null;
            }
            GameInstance.ResetClient();
        }

        /// <summary>
        /// Resets any running server, then starts a new NetServer on _iPort with MaximumConnections
        /// set to int.MaxValue and latency update messages enabled.
        /// </summary>
        public void NetworkServerStart( int _iPort = 4233 )
        {
            ResetServer();
            var config = new NetPeerConfiguration( RuntimeAppIdentifier );
            config.Port = _iPort;
            config.MaximumConnections = int.MaxValue;
            config.EnableMessageType( NetIncomingMessageType.ConnectionLatencyUpdated );
            GameInstance.Server = new NetServer( config );
            GameInstance.Server.Start();
        }

        public void NetworkServerStop()
        {
            ResetServer();
        }

        /// <summary>
        /// Replaces any existing client, stores _callback for NotifyNetworkConnected, and starts
        /// connecting. If Connect throws, ResetClient runs, which also disposes the callback just
        /// stored. The disconnected callback then receives the exception message instead.
        /// </summary>
        public void NetworkConnect( string _strHost, int _iPort = 4233, LuaFunction _callback = null )
        {
            ResetClient();
            mNetworkConnectedCallback = _callback;
            var config = new NetPeerConfiguration( RuntimeAppIdentifier );
            config.EnableMessageType( NetIncomingMessageType.ConnectionLatencyUpdated );
            GameInstance.Client = new NetClient( config );
            GameInstance.Client.Start();
            try
            {
                GameInstance.Client.Connect( _strHost, _iPort );
            }
            catch ( Exception _exception )
            {
                ResetClient();
                NotifyNetworkDisconnected( _exception.Message );
            }
        }

        /// <summary>
        /// Calls the connect callback with no arguments, if one is set.
        /// </summary>
        internal void NotifyNetworkConnected()
        {
            if ( mNetworkConnectedCallback != null )
            {
                mNetworkConnectedCallback.Call();
            }
        }

        public void NetworkOnLatencyUpdated( LuaFunction _callback )
        {
            if ( mNetworkLatencyUpdatedCallback != null )
            {
                mNetworkLatencyUpdatedCallback.Dispose();
            }
            mNetworkLatencyUpdatedCallback = _callback;
        }

        internal void NotifyNetworkLatencyUpdated( float _fLatency )
        {
            if (mNetworkLatencyUpdatedCallback != null)
            {
                mNetworkLatencyUpdatedCallback.Call(_fLatency);
            }
        }

        /// <summary>
        /// Clears only the connect callback. The disconnected and latency callbacks stay registered
        /// across disconnects.
        /// </summary>
        public void NetworkDisconnect()
        {
            ResetClient();
        }

        public void NetworkOnDisconnected( LuaFunction _callback )
        {
            if ( mNetworkDisconnectedCallback != null )
            {
                mNetworkDisconnectedCallback.Dispose();
            }
            mNetworkDisconnectedCallback = _callback;
        }
        internal void NotifyNetworkDisconnected( string _strReason )
        {
            if ( mNetworkDisconnectedCallback != null )
            {
                mNetworkDisconnectedCallback.Call( _strReason );
            }
        }

        public void NetworkServerOnPlayerJoined( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerJoinedCallback != null )
            {
                mNetworkServerPlayerJoinedCallback.Dispose();
            }
            mNetworkServerPlayerJoinedCallback = _callback;
        }

        /// <summary>
        /// Builds a fresh table for each join and passes it to the callback.
        /// </summary>
        internal void NotifyNetworkServerPlayerJoined( NetworkGamePlayer _player )
        {
            if ( mNetworkServerPlayerJoinedCallback != null )
            {
                var luaPlayer = Lua.NewTable();
                luaPlayer[ "id" ] = _player.PlayerId;
                luaPlayer[ "name" ] = _player.Name;
                luaPlayer[ "authenticated" ] = _player.IsAuthenticated;
                mNetworkServerPlayerJoinedCallback.Call( luaPlayer );
            }
        }

        public void NetworkServerOnPlayerLatencyUpdated( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerLatencyUpdatedCallback != null )
            {
                mNetworkServerPlayerLatencyUpdatedCallback.Dispose();
            }
            mNetworkServerPlayerLatencyUpdatedCallback = _callback;
        }

        internal void NotifyNetworkServerPlayerLatencyUpdated( NetworkGamePlayer _player, float _fLatency )
        {
            if ( mNetworkServerPlayerLatencyUpdatedCallback != null )
            {
                mNetworkServerPlayerLatencyUpdatedCallback.Call( _player.PlayerId, _fLatency );
            }
        }

        /// <summary>
        /// Disconnects the player's connection with the given reason. An unknown id throws
        /// CraftStudioRuntimeException.
        /// </summary>
        public void NetworkServerDisconnectPlayer( uint _uiPlayerId, string _strReason = "" )
        {
            NetworkGamePlayer pPlayer;
            if ( GameInstance.NetworkPlayers.TryGetValue( _uiPlayerId, out pPlayer ) )
            {
                pPlayer.Connection.Disconnect( _strReason );
            }
            else
            {
                throw new CraftStudioRuntimeException( string.Format( "Could not find player to disconnect (id {0})", _uiPlayerId ) );
            }
        }

        public void NetworkServerOnPlayerLeft( LuaFunction _callback )
        {
            if ( mNetworkServerPlayerLeftCallback != null )
            {
                mNetworkServerPlayerLeftCallback.Dispose();
            }
            mNetworkServerPlayerLeftCallback = _callback;
        }

        internal void NotifyNetworkServerPlayerLeft( NetworkGamePlayer _player, string _strReason )
        {
            if ( mNetworkServerPlayerLeftCallback != null )
            {
                mNetworkServerPlayerLeftCallback.Call( _player.PlayerId );
            }
        }

        /// <summary>
        /// Keys on the function value, so registering the same function again throws
        /// InvalidOperationException.
        /// </summary>
        public void NetworkRegisterMessageHandler( LuaFunction _function, NetworkMessageSide _side )
        {
            if ( maNetworkMessageHandlers.ContainsKey( _function ) )
            {
                throw new InvalidOperationException( "Message handler was already registered" );
            }
            maNetworkMessageHandlers[_function] = _side;
        }

        /// <summary>
        /// Loads a separate copy of a package map from its file under Data, with a new asset id,
        /// then wraps it and stores it in LuaAssets. Edits to this copy go to the new Map object,
        /// not to the package's Map, and CraftStudio.Destroy can drop it later. Returns nil when no
        /// Map asset has that full name.
        /// </summary>
        public LuaTable MapLoadFromPackage( string _strAssetFQName )
        {
            ushort targetAssetId;
            KeyValuePair<ushort, string> p;
            try
            {
                // The type check keeps a same-named asset of another type from matching. When no
                // asset matches, First throws and the catch returns nil.
                p = GameInstance.Game.GamePackage.AssetFQNames.First( ( KeyValuePair<ushort, string> x ) =>
                    x.Value == _strAssetFQName && GameInstance.Game.GamePackage.Assets[x.Key] is Map );
                targetAssetId = p.Key;
            }
            catch
            {
                return null;
            }

            // AssetTypeMap gives the entry type, used both to build the file path and to load the
            // file.
            var entryType = Asset.AssetTypeMap[GameInstance.Game.GamePackage.Assets[targetAssetId].GetType()];
            var path = Path.Combine( "Data", GamePackage.GetPathForAsset( targetAssetId, entryType ) );
            Asset pMap = Asset.LoadFromFile( GameInstance.Game.GamePackage.GetNextAssetId(), entryType, path );
            
            LuaTable luaMap = MakeLuaAsset( pMap );
            LuaAssets[pMap.Id] = luaMap;
            return luaMap;
        }

        /// <summary>
        /// Script coordinates are offset by Map.InitialBlockPosition before reaching the map, so
        /// script (0,0,0) reads the block at InitialBlockPosition itself.
        /// </summary>
        public int MapGetBlockIDAt( LuaTable _self, int _x, int _y, int _z )
        {
            var map = (Map)_self[ "inner" ];
            _self.Dispose();
            return map.GetBlockIDAt( Map.InitialBlockPosition + new IntVector3( _x, _y, _z ) );
        }

        /// <summary>
        /// Same offset as MapGetBlockIDAt.
        /// </summary>
        public CraftStudioCommon.ProjectData.BlockOrientation MapGetBlockOrientationAt( LuaTable _self, int _x, int _y, int _z )
        {
            var map = (Map)_self[ "inner" ];
            _self.Dispose();
            return map.GetBlockOrientationAt( Map.InitialBlockPosition + new IntVector3( _x, _y, _z ) );
        }

        /// <summary>
        /// Writes the block, then marks its chunk dirty in every MapRenderer whose Map is this map
        /// object, compared with ==. The block's placement is derived from InitialBlockPosition
        /// plus the script coordinates.
        /// </summary>
        public void MapSetBlockAt( LuaTable _self, int _x, int _y, int _z, byte _uiType, CraftStudioCommon.ProjectData.BlockOrientation _orientation = CraftStudioCommon.ProjectData.BlockOrientation.Rotated0 )
        {
            var map = (Map)_self[ "inner" ];
            _self.Dispose();
            IntVector3 vWorldBlockPosition = Map.InitialBlockPosition + new IntVector3( _x, _y, _z );
            map.SetBlockAt( vWorldBlockPosition, _uiType, _orientation );
            // Floor of a float division puts negative positions in the correct chunk. X = -1 gives
            // chunk -1, where C# integer division would truncate to 0.
            IntVector3 chunkLocation = new IntVector3(
                (int)(float)System.Math.Floor( (float)vWorldBlockPosition.X / (float)MapChunk.ChunkWidth ),
                (int)(float)System.Math.Floor( (float)vWorldBlockPosition.Y / (float)MapChunk.ChunkHeight ),
                (int)(float)System.Math.Floor( (float)vWorldBlockPosition.Z / (float)MapChunk.ChunkDepth ) );
            // Walks the whole node tree on every call, so the cost grows with the number of game
            // objects.
            GameInstance.NodeTree.Walk( ( GameObject _obj ) =>
                {
                    foreach ( var component in _obj.GetComponents( typeof( MapRenderer ) ) )
                    {
                        var mapRenderer = (MapRenderer)component;
                        if ( mapRenderer.Map == map )
                        {
                            mapRenderer.Renderer.MarkChunkDirty( chunkLocation );
                        }
                    }
                } );
        }

        /// <summary>
        /// Indexes BlockTypes directly with the script's block type. No range check is made here.
        /// </summary>
        public BlockShape TileSetGetBlockTypeShape( LuaTable _self, int _iBlockType )
        {
            var tileSet = (TileSet)_self[ "inner" ];
            _self.Dispose();
            return tileSet.BlockTypes[_iBlockType].Shape;
        }

        public int TileSetGetTileSize( LuaTable _self )
        {
            var tileSet = (TileSet)_self[ "inner" ];
            _self.Dispose();
            return tileSet.TileSize;
        }

        /// <summary>
        /// Plays the decoded effect with the given volume, pitch and pan, defaulting to 1, 0 and 0.
        /// Nothing is returned, so this playback cannot be controlled afterwards.
        /// </summary>
        public void SoundPlay( LuaTable _self, float _fVolume = 1.0f, float _fPitch = 0.0f, float _fPan = 0.0f )
        {
            var asset = (Sound)_self[ "inner" ];
            _self.Dispose();
            maSoundEffectsByAssetId[asset.Id].Play( _fVolume, _fPitch, _fPan );
        }

        /// <summary>
        /// Creates a new XNA SoundEffectInstance and wraps it with SoundInstance.New. The wrapper
        /// is not added to LuaAssets, so each call gives a distinct table and instance.
        /// </summary>
        public LuaTable SoundCreateInstance( LuaTable _self )
        {
            var asset = (Sound)_self[ "inner" ];
            _self.Dispose();
            SoundEffect pEffect = maSoundEffectsByAssetId[asset.Id];
            SoundEffectInstance pInstance = pEffect.CreateInstance();
            LuaTable luaInstance = maLuaAssetNews[typeof( SoundEffectInstance )].Call( null, pInstance )[0] as LuaTable;
            return luaInstance;
        }

        /// <summary>
        /// All SoundInstance methods unwrap inner as a SoundEffectInstance and forward to it.
        /// </summary>
        public void SoundInstancePlay( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Play();
        }

        public void SoundInstanceStop( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Stop();
        }

        public void SoundInstancePause( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Pause();
        }

        public void SoundInstanceResume( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Resume();
        }

        public void SoundInstanceSetVolume( LuaTable _self, float _fVolume )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Volume = _fVolume;
        }

        public float SoundInstanceGetVolume( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            return inst.Volume;
        }

        public void SoundInstanceSetPitch( LuaTable _self, float _fPitch )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Pitch = _fPitch;
        }

        public float SoundInstanceGetPitch( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            return inst.Pitch;
        }

        public void SoundInstanceSetPan( LuaTable _self, float _fPan )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.Pan = _fPan;
        }

        public float SoundInstanceGetPan( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            return inst.Pan;
        }

        public void SoundInstanceSetLoop( LuaTable _self, bool _bLoop )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            inst.IsLooped = _bLoop;
        }

        public bool SoundInstanceGetLoop( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            return inst.IsLooped;
        }

        /// <summary>
        /// Returns Playing, Paused or Stopped, matching the SoundInstance.State constants.
        /// </summary>
        public SoundState SoundInstanceGetState( LuaTable _self )
        {
            var inst = (SoundEffectInstance)_self[ "inner" ];
            _self.Dispose();
            return inst.State;
        }

        public string GameObjectGetName( LuaTable _self )
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();
            return obj.Name;
        }

        /// <summary>
        /// The name check runs after _self is disposed, so the wrapper reference is released even
        /// when the call throws. Both null and empty names are refused.
        /// </summary>
        public void GameObjectSetName( LuaTable _self, string _strName )
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();
            if ( string.IsNullOrEmpty( _strName ) )
            {
                throw new CraftStudioRuntimeException( "Cannot set GameObject name to be empty" );
            }
            obj.Name = _strName;
        }

        /// <summary>
        /// Adds a component of a named type with default settings. It is awakened immediately,
        /// queued to start, and its Lua table is returned.
        /// </summary>
        public LuaTable GameObjectCreateComponent( LuaTable _self, string _strTypeName )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();
            
            CraftStudioCommon.ProjectData.Components.GameObjectComponentType type;
            // Parses by enum member name, so the string must match a GameObjectComponentType name
            // such as "Camera".
            if (!Enum.TryParse( _strTypeName, out type ))
            {
                throw new CraftStudioRuntimeException( "Invalid component type name" );
            }

            switch ( type )
            {
                case CraftStudioCommon.ProjectData.Components.GameObjectComponentType.Transform:
                    throw new CraftStudioRuntimeException( "A GameObject can only have one Transform component" );
                    
                case CraftStudioCommon.ProjectData.Components.GameObjectComponentType.ScriptedBehavior:
                    throw new CraftStudioRuntimeException( "CreateComponent cannot be used for scripts, use CreateScriptedBehavior" );
                    
                default:
                    // ComponentTypeMap gives the schema class, and its parameterless constructor
                    // supplies default settings for the new component.
                    var schemaType = CraftStudioCommon.ProjectData.Components.Component.ComponentTypeMap[type];
                    var schemaInstance = (CraftStudioCommon.ProjectData.Components.Component)schemaType.GetConstructor( Type.EmptyTypes ).Invoke( null );
                    var instanceType = Components.Component.Instances[schemaType];
                    var instance = (Components.Component)instanceType.GetConstructor( 
                        new Type[] { typeof( GameObject ), schemaType } ).Invoke(
                        new object[] { obj, schemaInstance } );
                    obj.AddComponent( instance );
                    // Awake runs right away because the owning object already exists. The
                    // component is also queued to be started.
                    instance.Awake();
                    GameInstance.MarkComponentToBeStarted( instance );
                    return instance.LuaSelf;
            }
        }

        /// <summary>
        /// Adds a behavior for the given script asset. Entries of _propertyValues with string keys
        /// are copied onto the behavior's Lua table before Awake, so Awake already sees them.
        /// Entries with numeric keys are skipped.
        /// </summary>
        public LuaTable GameObjectCreateScriptedBehavior( LuaTable _self, LuaTable _script, LuaTable _propertyValues = null )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();

            var script = ( Script)_script[ "inner" ];
            _script.Dispose();
            
            var schemaScriptedBehavior = new CraftStudioCommon.ProjectData.Components.ScriptedBehavior();
            schemaScriptedBehavior.ScriptId = script.Id;
            var scriptedBehavior = new Components.ScriptedBehavior( obj, schemaScriptedBehavior );
            obj.AddComponent( scriptedBehavior );
            
            if ( _propertyValues != null )
            {
                foreach ( DictionaryEntry o in _propertyValues )
                {
                    string sPropName = o.Key as string;
                    if ( sPropName != null )
                    {
                        scriptedBehavior.LuaSelf[sPropName] = o.Value;
                    }
                }
            }
           
            scriptedBehavior.Awake();
            GameInstance.MarkComponentToBeStarted( scriptedBehavior );
            
            return scriptedBehavior.LuaSelf;
        }

        /// <summary>
        /// Returns the first component whose type name matches, or nil.
        /// </summary>
        public LuaTable GameObjectGetComponent( LuaTable _self, string _strTypeName )
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();

            var comps = obj.GetComponentsByTypeName( _strTypeName );
            return comps.Count > 0 ? comps[0].LuaSelf : null;
        }

        /// <summary>
        /// Returns the first behavior whose ScriptId equals the script asset's id, or nil.
        /// </summary>
        public LuaTable GameObjectGetScriptedBehavior(LuaTable _self, LuaTable _script)
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();

            var script = (Script)_script["inner"];
            _script.Dispose();

            foreach ( var component in obj.GetComponents( typeof( ScriptedBehavior ) ) )
            {
                var curBehavior = component as ScriptedBehavior;
                if ( curBehavior.ScriptId == script.Id )
                {
                    return component.LuaSelf;
                }
            }

            return null;
        }

        /// <summary>
        /// Older-API lookup that compares each behavior's script full name from AssetFQNames with
        /// _strScriptName.
        /// </summary>
        public LuaTable GameObjectGetScriptedBehaviorByScriptName( LuaTable _self, string _strScriptName )
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();
            
            foreach ( var component in obj.GetComponents( typeof( ScriptedBehavior ) ) )
            {
                var curBehavior = component as ScriptedBehavior;
                if ( GameInstance.Game.GamePackage.AssetFQNames[curBehavior.ScriptId] == _strScriptName )
                {
                    return component.LuaSelf;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves _self under _newParent, or to root level when _newParent is nil. _bKeepLocal
        /// decides whether the local values or the world placement are kept.
        /// </summary>
        public void GameObjectSetParent( LuaTable _self, LuaTable _newParent, bool _bKeepLocal = false )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();

            GameObject newParent = null;
            if ( _newParent != null )
            {
                newParent = (GameObject)_newParent[ "inner" ];
                _newParent.Dispose();
            }


            // Both checks run before the hierarchy changes, so a refused call leaves the tree as
            // it was.
            if ( obj.PendingForDestruction )
            {
                throw new CraftStudioRuntimeException( "Can't reparent an object that is about to be destroyed" );
            }
            if ( newParent != null && newParent.PendingForDestruction )
            {
                throw new CraftStudioRuntimeException( "Can't reparent to an object that is about to be destroyed" );
            }

            // Unless _bKeepLocal is set, the global matrix taken before the move is handed back to
            // the Transform afterwards. The Transform is then rebuilt from its old world placement
            // instead of keeping its old local values.
            var vGlobalMatrix = Matrix.Identity;
            if (!_bKeepLocal)
            {
                vGlobalMatrix = obj.Transform.ComputeGlobalMatrix();
            }

            // Detaches the object from whichever list held it: the old parent's Children or the
            // tree's root list.
            if (obj.ParentNodeId != ushort.MaxValue)
            {
                var oldParent = GameInstance.NodeTree.NodesById[ obj.ParentNodeId ];
                oldParent.Children.Remove( obj );
            }
            else
            {
                GameInstance.NodeTree.RootNodes.Remove( obj );
            }

            // ParentNodeId and the lists change together, keeping the id and the
            // Children/RootNodes membership consistent.
            if ( newParent != null )
            {
                obj.ParentNodeId = newParent.NodeId;
                newParent.Children.Add( obj );
            }
            else
            {
                obj.ParentNodeId = ushort.MaxValue;
                GameInstance.NodeTree.RootNodes.Add( obj );
            }

            if (!_bKeepLocal)
            {
                obj.Transform.SetupFromGlobalMatrix( vGlobalMatrix );
            }
        }
            
        /// <summary>
        /// Returns nil for root objects, otherwise the parent's wrapper from NodesById.
        /// </summary>
        public LuaTable GameObjectGetParent( LuaTable _self )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();

            if ( obj.ParentNodeId == ushort.MaxValue )
            {
                return null;
            }
            else
            {
                return GameInstance.NodeTree.NodesById[ obj.ParentNodeId ].LuaSelf;
            }
        }

        /// <summary>
        /// Non-recursive by default, so only direct children are searched.
        /// </summary>
        public LuaTable GameObjectFindChild( LuaTable _self, string _strName, bool _bRecursive = false )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();

            var target = GameObjectFindChildRecurse( obj, _strName, _bRecursive );
            return target != null ? target.LuaSelf : null;
        }

        /// <summary>
        /// Depth-first in child order, so a match inside an earlier child's subtree is returned
        /// before a direct child further along. A direct child is returned on its name alone. A
        /// match found deeper is returned only when it is not pending destruction; otherwise the
        /// search continues.
        /// </summary>
        public GameObject GameObjectFindChildRecurse( GameObject _obj, string _strName, bool _bRecursive = false )
        {
            foreach ( GameObject child in _obj.Children )
            {
                if ( child.Name == _strName )
                {
                    return child;
                }
                
                if ( _bRecursive )
                {
                    GameObject recursed = GameObjectFindChildRecurse( child, _strName, true );
                    if ( recursed != null && !recursed.PendingForDestruction )
                    {
                        return recursed;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a 1-based Lua array of children, skipping those pending destruction. Children A,
        /// B (pending) and C give A at index 1 and C at index 2.
        /// </summary>
        public LuaTable GameObjectGetChildren( LuaTable _self )
        {
            var obj = (GameObject)_self["inner"];
            _self.Dispose();

            var aRetChildren = Lua.NewTable();
            int iLuaIndex = 1;
            foreach ( GameObject child in obj.Children )
            {
                if ( child.PendingForDestruction )
                {
                    continue;
                }
                aRetChildren[iLuaIndex] = child.LuaSelf;
                ++iLuaIndex;
            }

            return aRetChildren;
        }

        /// <summary>
        /// Same 1-based array built from the tree's root objects, also skipping those pending
        /// destruction.
        /// </summary>
        public LuaTable GetRootGameObjects()
        {
            var aRoots = Lua.NewTable();
            int iLuaIndex = 1;
            foreach ( GameObject obj in GameInstance.NodeTree.RootNodes )
            {
                if ( obj.PendingForDestruction )
                {
                    continue;
                }
                aRoots[iLuaIndex] = obj.LuaSelf;
                ++iLuaIndex;
            }

            return aRoots;
        }

        /// <summary>
        /// Calls the named method on each ScriptedBehavior of the object as behavior:method(args),
        /// skipping behaviors without it. A non-function value under that name makes the cast
        /// throw. _args is disposed only after all calls, since every call receives the same table.
        /// </summary>
        public void GameObjectSendMessage( LuaTable _self, string _strMethodName, LuaTable _args = null )
        {
            var obj = (GameObject)_self[ "inner" ];
            _self.Dispose();

            foreach ( var component in obj.GetComponents( typeof( ScriptedBehavior ) ) )
            {
                var luaBehavior = ( (ScriptedBehavior)component ).LuaSelf;
                var luaFunc = (LuaFunction)luaBehavior[_strMethodName];
                if ( luaFunc != null )
                {
                    luaFunc.Call( luaBehavior, _args );
                }
            }

            if ( _args != null )
            {
                _args.Dispose();
            }
        }

        /// <summary>
        /// Delivers an incoming network message. A behavior method runs only if it is registered in
        /// maNetworkMessageHandlers and its side admits the message. It receives the args and the
        /// sender's player id.
        /// </summary>
        public void GameObjectRemoteSendMessage( GameObject _obj, string _strMethodName, LuaTable _args, uint _uiSenderPlayerId, bool _bSentToServer )
        {
            foreach ( var component in _obj.GetComponents( typeof( ScriptedBehavior ) ) )
            {
                var luaBehavior = ( (ScriptedBehavior)component ).LuaSelf;
                var luaFunc = (LuaFunction)luaBehavior[_strMethodName];
                NetworkMessageSide recipient;
                if ( luaFunc != null && maNetworkMessageHandlers.TryGetValue( luaFunc, out recipient ) )
                {
                    // Example: a Players handler fails all three tests when _bSentToServer is true
                    // and is skipped, but runs for a message sent to players. Server and Any
                    // handlers pass in both directions.
                    if ( recipient == NetworkMessageSide.Any ||
                        !_bSentToServer ||
                        recipient == NetworkMessageSide.Server )
                    {
                        luaFunc.Call( luaBehavior, _args, _uiSenderPlayerId );
                    }
                }
            }

            if ( _args != null )
            {
                _args.Dispose();
            }
        }

        /// <summary>
        /// SetPosition places the object in world space through SetGlobalPosition. The Local
        /// variants below assign Position, which is relative to the parent.
        /// </summary>
        public void TransformSetPosition( LuaTable _self, LuaTable _vLuaPos )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.SetGlobalPosition(UnpackLuaVector3(_vLuaPos));
        }

        /// <summary>
        /// Same as TransformSetPosition, taking three numbers for pre-version-1 packages.
        /// </summary>
        public void TransformSetPositionXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.SetGlobalPosition(new Vector3( _x, _y, _z ));
        }

        public void TransformSetLocalPosition( LuaTable _self, LuaTable _vLuaPos )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.Position = UnpackLuaVector3(_vLuaPos);
        }

        public void TransformSetLocalPositionXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.Position = new Vector3( _x, _y, _z );
        }

        /// <summary>
        /// Takes degrees, with Y as yaw, X as pitch and Z as roll, each converted to radians for
        /// CreateFromYawPitchRoll. (0, 90, 0) turns 90 degrees about the yaw axis.
        /// </summary>
        public void TransformSetEulerAngles( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = UnpackLuaVector3(_vLuaEulerAngles);
            xf.SetGlobalOrientation(Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(v.Y), MathHelper.ToRadians(v.X), MathHelper.ToRadians(v.Z)));
        }

        public void TransformSetEulerAnglesXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.SetGlobalOrientation(Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z)));
        }

        /// <summary>
        /// Same angle convention, but the result becomes the local Orientation instead of the
        /// global one.
        /// </summary>
        public void TransformSetLocalEulerAngles( LuaTable _self, LuaTable _vLuaEulerAngles )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = UnpackLuaVector3(_vLuaEulerAngles);
            var qOri = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(v.Y), MathHelper.ToRadians(v.X), MathHelper.ToRadians(v.Z));
            xf.Orientation = qOri;
        }

        public void TransformSetLocalEulerAnglesXYZ( LuaTable _self, float _x, float _y, float _z )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var qOri = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z));
            xf.Orientation = qOri;
        }

        /// <summary>
        /// Takes a quaternion table directly, with no angle conversion.
        /// </summary>
        public void TransformSetOrientation( LuaTable _self, LuaTable _qLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var q = UnpackLuaQuaternion(_qLuaOrientation);
            xf.SetGlobalOrientation(q);
        }

        public void TransformSetLocalOrientation( LuaTable _self, LuaTable _qLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var q = UnpackLuaQuaternion(_qLuaOrientation);
            xf.Orientation = q;
        }

        /// <summary>
        /// Scale is always the local scale. No global variant exists.
        /// </summary>
        public void TransformSetLocalScale( LuaTable _self, LuaTable _vLuaScale )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = UnpackLuaVector3(_vLuaScale);
            xf.Scale = v;
        }

        public void TransformSetLocalScaleXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = new Vector3( _x, _y, _z);
            xf.Scale = v;
        }

        /// <summary>
        /// Each getter returns a new orphaned Lua Vector3 or Quaternion, so changing it in Lua does
        /// not move the object until it is passed back to a setter.
        /// </summary>
        public LuaTable TransformGetPosition( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = xf.GetGlobalPosition();
            return CreateLuaVector3(v);
        }

        public LuaTable TransformGetLocalPosition( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = xf.Position;
            return CreateLuaVector3(v);
        }

        /// <summary>
        /// Converts the global orientation back to angles with ToEulerAngles and returns them as a
        /// Vector3.
        /// </summary>
        public LuaTable TransformGetEulerAngles( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            Vector3 v = xf.GetGlobalOrientation().ToEulerAngles();
            return CreateLuaVector3(v);
        }

        public LuaTable TransformGetLocalEulerAngles( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = xf.Orientation.ToEulerAngles();
            return CreateLuaVector3(v);
        }

        public LuaTable TransformGetOrientation( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var q = xf.GetGlobalOrientation();
            return CreateLuaQuaternion(q);
        }

        public LuaTable TransformGetLocalOrientation( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var q = xf.Orientation;
            return CreateLuaQuaternion(q);
        }

        public LuaTable TransformGetLocalScale( LuaTable _self )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = xf.Scale;
            return CreateLuaVector3(v);
        }

        /// <summary>
        /// Adds a world-space offset to the global position.
        /// </summary>
        public void TransformMove( LuaTable _self, LuaTable _vLuaOffset )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var vofs = UnpackLuaVector3(_vLuaOffset);
            var v = xf.GetGlobalPosition() + vofs;
            xf.SetGlobalPosition(v);
        }

        public void TransformMoveXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = xf.GetGlobalPosition() + new Vector3( _x, _y, _z );
            xf.SetGlobalPosition(v);
        }

        /// <summary>
        /// Rotates the offset by the local orientation and adds it to the local position. (0,0,1)
        /// moves one unit along the object's own Z axis, expressed in the parent's space.
        /// </summary>
        public void TransformMoveOriented( LuaTable _self, LuaTable _vLuaOffset )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var vofs = UnpackLuaVector3(_vLuaOffset);
            var v = Vector3.Transform(vofs, xf.Orientation);
            xf.Position += v;
        }

        public void TransformMoveOrientedXYZ( LuaTable _self, float _x, float _y, float _z )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var v = Vector3.Transform(new Vector3( _x, _y, _z), xf.Orientation);
            xf.Position += v;
        }

        /// <summary>
        /// Adds the offset to the local position without rotating it, so the move follows the
        /// parent's axes.
        /// </summary>
        public void TransformMoveLocal( LuaTable _self, LuaTable _vLuaOffset )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var vofs = UnpackLuaVector3(_vLuaOffset);
            xf.Position += vofs;
        }

        public void TransformMoveLocalXYZ(LuaTable _self, float _x, float _y, float _z)
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var vofs = new Vector3( _x, _y, _z);
            xf.Position += vofs;
        }

        /// <summary>
        /// Global Euler rotation. The offset quaternion multiplies the current global orientation
        /// from the left.
        /// </summary>
        public void TransformRotateEulerAngles( LuaTable _self, LuaTable _vLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var ofs = UnpackLuaVector3(_vLuaOrientation);
            var o = xf.GetGlobalOrientation();
            o = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(ofs.Y), MathHelper.ToRadians(ofs.X), MathHelper.ToRadians(ofs.Z)) * o;
            xf.SetGlobalOrientation(o);
        }

        public void TransformRotateEulerAnglesXYZ( LuaTable _self, float _x, float _y, float _z )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var o = xf.GetGlobalOrientation();
            o = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z)) * o;
            xf.SetGlobalOrientation(o);
        }

        /// <summary>
        /// Local Euler rotation. The local orientation is multiplied on the right by the offset.
        /// </summary>
        public void TransformRotateLocalEulerAngles( LuaTable _self, LuaTable _vLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var ofs = UnpackLuaVector3(_vLuaOrientation);
            xf.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(ofs.Y), MathHelper.ToRadians(ofs.X), MathHelper.ToRadians(ofs.Z));
        }

        public void TransformRotateLocalEulerAnglesXYZ( LuaTable _self, float _x, float _y, float _z )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            xf.Orientation *= Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(_y), MathHelper.ToRadians(_x), MathHelper.ToRadians(_z));
        }

        /// <summary>
        /// Quaternion form of the global rotation, using the same left multiplication.
        /// </summary>
        public void TransformRotate( LuaTable _self, LuaTable _qLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var ofs = UnpackLuaQuaternion(_qLuaOrientation);
            var o = xf.GetGlobalOrientation();
            o = ofs * o;
            xf.SetGlobalOrientation(o);
        }

        /// <summary>
        /// Quaternion form of the local rotation, using the same right multiplication.
        /// </summary>
        public void TransformRotateLocal( LuaTable _self, LuaTable _qLuaOrientation )
        {
            var xf = (Transform)_self["inner"];
            _self.Dispose();
            var ofs = UnpackLuaQuaternion(_qLuaOrientation);
            xf.Orientation *= ofs;
        }

        public void CameraSetProjectionMode( LuaTable _self, CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode _projectionMode )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            cam.ActualCamera.ProjectionMode = _projectionMode;
        }

        public CraftStudioCommon.ProjectData.Components.Camera.CameraProjectionMode CameraGetProjectionMode( LuaTable _self )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            return cam.ActualCamera.ProjectionMode;
        }

        /// <summary>
        /// Lua works in degrees, while ActualCamera.FOV is stored in radians. 60 becomes about
        /// 1.047, and CameraGetFOV converts it back.
        /// </summary>
        public void CameraSetFOV( LuaTable _self, float _fFOV )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            cam.ActualCamera.FOV = MathHelper.ToRadians( _fFOV );
        }

        public float CameraGetFOV( LuaTable _self )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            return MathHelper.ToDegrees( cam.ActualCamera.FOV );
        }

        public void CameraSetOrthographicScale( LuaTable _self, float _fOrthographicScale )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            cam.ActualCamera.OrthographicScale = _fOrthographicScale;
        }

        public float CameraGetOrthographicScale( LuaTable _self )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            return cam.ActualCamera.OrthographicScale;
        }

        /// <summary>
        /// Viewport position and size are stored exactly as given. This class applies no clamping
        /// or unit conversion.
        /// </summary>
        public void CameraSetRenderViewportPosition( LuaTable _self, float _fX, float _fY )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            cam.ViewportPosition = new Vector2( _fX, _fY );
        }

        public LuaTable CameraGetRenderViewportPosition( LuaTable _self )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            var retTable = Lua.NewTable();
            retTable["x"] = cam.ViewportPosition.X;
            retTable["y"] = cam.ViewportPosition.Y;
            return retTable;
        }

        public void CameraSetRenderViewportSize( LuaTable _self, float _fWidth, float _fHeight )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            cam.ViewportSize = new Vector2( _fWidth, _fHeight );
        }

        public LuaTable CameraGetRenderViewportSize( LuaTable _self )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            var retTable = Lua.NewTable();
            retTable["x"] = cam.ViewportSize.X;
            retTable["y"] = cam.ViewportSize.Y;
            return retTable;
        }

        /// <summary>
        /// Converts the Lua {x, y} screen position to integer pixels by truncation, so 10.7 becomes
        /// 10. The camera then computes the screen ray, which is returned as a Lua Ray.
        /// </summary>
        public LuaTable CameraCreateRay( LuaTable _self, LuaTable _position )
        {
            var cam = (Camera)_self[ "inner" ];
            _self.Dispose();
            var ray = cam.ActualCamera.ComputeScreenRay( new Point( (int)(double)_position["x"], (int)(double)_position["y"] ) );
            _position.Dispose();
            return CreateLuaRay( ray );
        }

        /// <summary>
        /// Passing nil clears the animation.
        /// </summary>
        public void ModelRendererSetAnimation( LuaTable _self, LuaTable _anim )
        {
            var rndr = (ModelRenderer)_self["inner"];
            _self.Dispose();
            if ( _anim != null )
            {
                var pModelAnim = (ModelAnimation)_anim["inner"];
                _anim.Dispose();
                rndr.SetAnimation( pModelAnim );
            }
            else
            {
                rndr.SetAnimation( null );
            }
        }

        /// <summary>
        /// Returns the animation's stored wrapper from LuaAssets, or nil when no animation is set.
        /// </summary>
        public LuaTable ModelRendererGetAnimation( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            var pModelAnim = rndr.GetAnimation();
            return pModelAnim != null ? LuaAssets[pModelAnim.Id] : null;
        }

        /// <summary>
        /// Loops by default.
        /// </summary>
        public void ModelRendererStartAnimationPlayback( LuaTable _self, bool _bLoop = true )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.StartAnimationPlayback( _bLoop );
        }

        public void ModelRendererStopAnimationPlayback( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.StopAnimationPlayback();
        }

        public float ModelRendererGetAnimationTime( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.GetAnimationTime();
        }

        public void ModelRendererSetAnimationTime( LuaTable _self, float _fTime )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.SetAnimationTime(_fTime);
        }

        public float ModelRendererGetAnimationDuration( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.GetAnimationDuration();
        }

        public bool ModelRendererIsAnimationPlaying( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.IsAnimationPlaying;
        }

        public float ModelRendererGetOpacity( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Renderer.Opacity;
        }

        public void ModelRendererSetOpacity( LuaTable _self, float _fOpacity )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.Renderer.Opacity = _fOpacity;
        }

        public LuaTable ModelRendererGetModel( LuaTable _self )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            return LuaAssets[rndr.Model.Id];
        }

        /// <summary>
        /// Finds a model block by name and returns its world placement as {position, orientation},
        /// or nil when no block has that name. The position is the block center passed through the
        /// object's global matrix. The orientation is the object's global orientation times the
        /// block's.
        /// </summary>
        public LuaTable ModelRendererGetBlockTransform( LuaTable _self, string _strBlockName )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            
            ModelNode pBlock = rndr.Renderer.ModelNodeTree.NodesById.Values.FirstOrDefault( x => x.Name == _strBlockName );
            if ( pBlock == null )
            {
                return null;
            }

            // Model global orientation
            Quaternion qGlobalOrientation = rndr.GameObject.Transform.GetGlobalOrientation();

            // Block global position
            Vector3 vGlobalPosition = Vector3.Transform(
                pBlock.GetGlobalBlockCenterPosition(),
                rndr.GameObject.Transform.ComputeGlobalMatrix() );

            // Block global orientation
            Quaternion qGlobalBlockOrientation = qGlobalOrientation * pBlock.GetGlobalOrientation();

            // Build resulting table
            var table = Lua.NewTable();
            // The vector and quaternion are created non-orphaned because the result table keeps
            // them. Their .NET references are disposed once they are stored.
            var posTable = CreateLuaVector3( vGlobalPosition, false );
            table[ "position" ] = posTable;
            posTable.Dispose();
            var oriTable = CreateLuaQuaternion( qGlobalBlockOrientation, false );
            table[ "orientation" ] = oriTable;
            oriTable.Dispose();

            return table;
        }

        /// <summary>
        /// Setting nil forces the animation to be cleared. Clearing sets no animation and restarts
        /// playback with looping on.
        /// </summary>
        public void ModelRendererSetModel( LuaTable _self, LuaTable _model, bool _bClearAnimation = true )
        {
            var rndr = (ModelRenderer)_self[ "inner" ];
            _self.Dispose();
            
            if ( _model != null )
            {
                var model = (Model)_model[ "inner" ];
                _model.Dispose();
                rndr.Model = model;
            }
            else
            {
                rndr.Model = null;
                _bClearAnimation = true;
            }

            if ( _bClearAnimation )
            {
                rndr.SetAnimation( null );
                rndr.StartAnimationPlayback( true );
            }
        }

        /// <summary>
        /// Returns the stored wrapper for the current map's id.
        /// </summary>
        public LuaTable MapRendererGetMap( LuaTable _self )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            return LuaAssets[rndr.Map.Id];
        }

        /// <summary>
        /// By default also switches to the tile set named by the map's TileSetId, throwing if the
        /// package has none. The map is assigned before that check, so it stays changed even when
        /// the call throws.
        /// </summary>
        public void MapRendererSetMap( LuaTable _self, LuaTable _map, bool _bReplaceTileSet = true )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            var map = (Map)_map["inner"];
            _map.Dispose();
            rndr.Map = map;
            if ( _bReplaceTileSet )
            {
                TileSet pTileSet;
                if ( !GameInstance.Game.GamePackage.TryGetAsset( map.TileSetId, out pTileSet ) )
                {
                    throw new CraftStudioRuntimeException( string.Format( "No such tile set in game package: {0}", map.TileSetId ) );
                }
                rndr.TileSet = pTileSet;
            }
        }

        public LuaTable MapRendererGetTileSet( LuaTable _self )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            return LuaAssets[rndr.TileSet.Id];
        }

        public void MapRendererSetTileSet( LuaTable _self, LuaTable _tileSet )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            var tileSet = (TileSet)_tileSet["inner"];
            _tileSet.Dispose();
            rndr.TileSet = tileSet;
        }

        public float MapRendererGetOpacity( LuaTable _self )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Renderer.Opacity;
        }

        public void MapRendererSetOpacity( LuaTable _self, float _fOpacity )
        {
            var rndr = (MapRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.Renderer.Opacity = _fOpacity;
        }

        /// <summary>
        /// Returns nil when no font is set, otherwise the font's stored wrapper.
        /// </summary>
        public LuaTable TextRendererGetFont( LuaTable _self )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Font == null ?
                null :
                LuaAssets[rndr.Font.Id];
        }

        public void TextRendererSetFont( LuaTable _self, LuaTable _font )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            var font = (Font)_font["inner"];
            _font.Dispose();
            rndr.Font = font;
        }
            
        public string TextRendererGetText( LuaTable _self )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Renderer.Text;
        }

        public void TextRendererSetText( LuaTable _self, string _strText )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.Renderer.Text = _strText;
        }

        public TextAlignment TextRendererGetAlignment( LuaTable _self )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Renderer.Alignment;
        }

        public void TextRendererSetAlignment( LuaTable _self, TextAlignment _alignment )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.Renderer.Alignment = _alignment;
        }

        public float TextRendererGetOpacity( LuaTable _self )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            return rndr.Renderer.Opacity;
        }

        public void TextRendererSetOpacity( LuaTable _self, float _fOpacity )
        {
            var rndr = (TextRenderer)_self[ "inner" ];
            _self.Dispose();
            rndr.Renderer.Opacity = _fOpacity;
        }
        /// <summary>
        /// Scales the renderer's width by 0.0625, so a width of 160 is reported as 10. A nil text
        /// is passed on to GetTextWidth as null.
        /// </summary>
        public float TextRendererGetTextWidth(LuaTable _self, string _strText = null)
        {
            var txtRend = (TextRenderer)_self["inner"];
            _self.Dispose();
            return txtRend.Renderer.GetTextWidth(_strText) * 0.0625f;
        }

        /// <summary>
        /// Sets gravity for the whole physics world, not for one body.
        /// </summary>
        public void CSPhysicsSetGravity( LuaTable _luaGravity )
        {
            var vGravity = UnpackLuaVector3( _luaGravity );
            this.GameInstance.SetGravity( vGravity );
        }

        public void PhysicsSetBodyType( LuaTable _self, CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType _bodyType )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetBodyType( _bodyType );
        }

        public void PhysicsSetFreezePosition( LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetFreezePosition( _bFreezeX, _bFreezeY, _bFreezeZ );
        }

        public void PhysicsSetFreezeRotation( LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetFreezeRotation( _bFreezeX, _bFreezeY, _bFreezeZ );
        }

        public void PhysicsSetMass( LuaTable _self, float _fMass )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetMass( _fMass );
        }

        /// <summary>
        /// The box size comes from a Vector3 table.
        /// </summary>
        public void PhysicsSetupAsBox( LuaTable _self, LuaTable _luaSize )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            var vSize = UnpackLuaVector3( _luaSize );
            phys.SetupAsBox( vSize );
        }

        public void PhysicsSetupAsSphere( LuaTable _self, float _fRadius )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetupAsSphere( _fRadius );
        }

        public void PhysicsSetupAsCapsule( LuaTable _self, float _fRadius, float _fHeight )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();
            phys.SetupAsCapsule( _fRadius, _fHeight );
        }

        /// <summary>
        /// Uses the given tile set, or else the one named by the map's TileSetId in the package,
        /// throwing if that is missing.
        /// </summary>
        public void PhysicsSetupAsMap( LuaTable _self, LuaTable _map, LuaTable _tileSet = null )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            var map = (Map)_map["inner"];
            _map.Dispose();

            TileSet tileSet = null;
            if ( _tileSet != null )
            {
                tileSet = (TileSet)_tileSet["inner"];
                _tileSet.Dispose();
            }
            else if ( !GameInstance.Game.GamePackage.TryGetAsset( map.TileSetId, out tileSet ) )
            {
                throw new CraftStudioRuntimeException( string.Format( "No such tile set in game package: {0}", map.TileSetId ) );
            }

            phys.SetupAsMap( map, tileSet );
        }

        /// <summary>
        /// With an offset, the force is applied at that point relative to the body, which can also
        /// spin it; without one, it is applied at the center. The body is then activated so that a
        /// sleeping Bullet body responds.
        /// </summary>
        public void PhysicsApplyForce( LuaTable _self, LuaTable _luaForce, LuaTable _luaOffset = null )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            IndexedVector3 vForce = new IndexedVector3( UnpackLuaVector3( _luaForce ) );
            if ( _luaOffset != null )
            {
                IndexedVector3 vOffset = new IndexedVector3( UnpackLuaVector3( _luaOffset ) );
                phys.Body.ApplyForce( ref vForce, ref vOffset );
            }
            else
            {
                phys.Body.ApplyCentralForce( ref vForce );
            }
            phys.Body.Activate();
        }

        /// <summary>
        /// Same pattern as PhysicsApplyForce with an instant impulse.
        /// </summary>
        public void PhysicsApplyImpulse( LuaTable _self, LuaTable _luaImpulse, LuaTable _luaOffset = null )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            IndexedVector3 vImpulse = new IndexedVector3( UnpackLuaVector3( _luaImpulse ) );
            if ( _luaOffset != null )
            {
                IndexedVector3 vOffset = new IndexedVector3( UnpackLuaVector3( _luaOffset ) );
                phys.Body.ApplyImpulse( ref vImpulse, ref vOffset );
            }
            else
            {
                phys.Body.ApplyCentralImpulse( ref vImpulse );
            }
            phys.Body.Activate();
        }

        /// <summary>
        /// Torque and torque impulse act on rotation only, and both wake the body.
        /// </summary>
        public void PhysicsApplyTorque( LuaTable _self, LuaTable _luaForce )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            IndexedVector3 vForce = new IndexedVector3( UnpackLuaVector3( _luaForce ) );
            phys.Body.ApplyTorque( ref vForce );
            phys.Body.Activate();
        }

        public void PhysicsApplyTorqueImpulse( LuaTable _self, LuaTable _luaImpulse )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            IndexedVector3 vImpulse = new IndexedVector3( UnpackLuaVector3( _luaImpulse ) );
            phys.Body.ApplyTorqueImpulse( ref vImpulse );
            phys.Body.Activate();
        }

        /// <summary>
        /// Velocities convert between XNA Vector3 and Bullet's IndexedVector3 with explicit casts.
        /// </summary>
        public LuaTable PhysicsGetLinearVelocity( LuaTable _self )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            return CreateLuaVector3( (Vector3)phys.Body.GetLinearVelocity() );
        }

        /// <summary>
        /// Setting a velocity also activates the body so the new value takes effect on a sleeping
        /// body.
        /// </summary>
        public void PhysicsSetLinearVelocity( LuaTable _self, LuaTable _luaVelocity )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            phys.Body.SetLinearVelocity( (IndexedVector3)UnpackLuaVector3( _luaVelocity ) );
            phys.Body.Activate();
        }

        public LuaTable PhysicsGetAngularVelocity( LuaTable _self )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            return CreateLuaVector3( (Vector3)phys.Body.GetAngularVelocity() );
        }

        public void PhysicsSetAngularVelocity( LuaTable _self, LuaTable _luaVelocity )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            phys.Body.SetAngularVelocity( (IndexedVector3)UnpackLuaVector3( _luaVelocity ) );
            phys.Body.Activate();
        }

        /// <summary>
        /// Warp methods change the GameObject Transform first, then WarpToGameObjectTransform moves
        /// the body to match. Reversing the order would warp the body to the old transform.
        /// </summary>
        public void PhysicsWarpPosition( LuaTable _self, LuaTable _luaPosition )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vNewPosition = UnpackLuaVector3( _luaPosition );
            phys.GameObject.Transform.SetGlobalPosition( vNewPosition );
            phys.WarpToGameObjectTransform();
        }

        public void PhysicsOffsetPosition( LuaTable _self, LuaTable _luaOffset )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vNewPosition = phys.GameObject.Transform.GetGlobalPosition() + UnpackLuaVector3( _luaOffset );
            phys.GameObject.Transform.SetGlobalPosition( vNewPosition );
            phys.WarpToGameObjectTransform();
        }

        /// <summary>
        /// The offset is rotated by the global orientation, so (0,0,1) moves one unit along the
        /// object's own Z axis in world space.
        /// </summary>
        public void PhysicsOffsetPositionOriented( LuaTable _self, LuaTable _luaOffset )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vNewPosition = phys.GameObject.Transform.GetGlobalPosition() +
                Vector3.Transform( UnpackLuaVector3( _luaOffset ), phys.GameObject.Transform.GetGlobalOrientation() );
            phys.GameObject.Transform.SetGlobalPosition( vNewPosition );
            phys.WarpToGameObjectTransform();
        }

        public void PhysicsWarpEulerAngles( LuaTable _self, LuaTable _luaAngles )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vAngles = UnpackLuaVector3( _luaAngles );
            phys.GameObject.Transform.SetGlobalOrientation( Quaternion.CreateFromYawPitchRoll( MathHelper.ToRadians( vAngles.Y ), MathHelper.ToRadians( vAngles.X ), MathHelper.ToRadians( vAngles.Z ) ) );
            phys.WarpToGameObjectTransform();
        }

        public void PhysicsWarpOrientation( LuaTable _self, LuaTable _luaQuaternion )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Quaternion qOrientation = UnpackLuaQuaternion( _luaQuaternion );
            phys.GameObject.Transform.SetGlobalOrientation( qOrientation );
            phys.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Offsets premultiply the current global orientation, in the same way as Transform
        /// rotations.
        /// </summary>
        public void PhysicsOffsetEulerAngles( LuaTable _self, LuaTable _luaAngles )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vAngles = UnpackLuaVector3( _luaAngles );
            Quaternion qOrientation = phys.GameObject.Transform.GetGlobalOrientation();
            qOrientation = Quaternion.CreateFromYawPitchRoll( MathHelper.ToRadians( vAngles.Y ), MathHelper.ToRadians( vAngles.X ), MathHelper.ToRadians( vAngles.Z ) ) * qOrientation;
            phys.GameObject.Transform.SetGlobalOrientation( qOrientation );
            phys.WarpToGameObjectTransform();
        }

        public void PhysicsOffsetOrientation( LuaTable _self, LuaTable _luaQuaternion )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            Quaternion qOrientation = phys.GameObject.Transform.GetGlobalOrientation();
            qOrientation = UnpackLuaQuaternion( _luaQuaternion ) * qOrientation;
            phys.GameObject.Transform.SetGlobalOrientation( qOrientation );
            phys.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Sets friction and wakes the body.
        /// </summary>
        public void PhysicsSetFriction( LuaTable _self, float _fFriction )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            phys.Body.SetFriction( _fFriction );
            phys.Body.Activate();
        }

        public float PhysicsGetFriction( LuaTable _self )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            return phys.Body.GetFriction();
        }

        public void PhysicsSetAnisotropicFriction( LuaTable _self, LuaTable _luaFriction )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            var friction = new IndexedVector3( UnpackLuaVector3( _luaFriction ) );
            phys.Body.SetAnisotropicFriction( ref friction );
            phys.Body.Activate();
        }

        public LuaTable PhysicsGetAnisotropicFriction( LuaTable _self )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            return CreateLuaVector3( (Vector3)phys.Body.GetAnisotropicFriction() );
        }

        /// <summary>
        /// Links two bodies with a Bullet hinge. Each anchor and axis is given in its own body's
        /// frame, and the constraint is added to the shared physics world.
        /// </summary>
        public void PhysicsCreateHingeJoint( LuaTable _self, LuaTable _other, LuaTable _anchorSelf, LuaTable _anchorOther, LuaTable _axisSelf, LuaTable _axisOther )
        {
            var phys = (Physics)_self["inner"];
            _self.Dispose();

            var otherPhys = (Physics)_other["inner"];
            _other.Dispose();

            var anchorSelf = new IndexedVector3( UnpackLuaVector3( _anchorSelf ) );
            var anchorOther = new IndexedVector3( UnpackLuaVector3( _anchorOther ) );
            var axisSelf = new IndexedVector3( UnpackLuaVector3( _axisSelf ) );
            var axisOther = new IndexedVector3( UnpackLuaVector3( _axisOther ) );

            GameInstance.PhysicsWorld.AddConstraint( new HingeConstraint( phys.Body, otherPhys.Body,
                ref anchorSelf, ref anchorOther, ref axisSelf, ref axisOther ) );
        }

        /// <summary>
        /// A SyncId of uint.MaxValue means not set up. A sync can be set up only once, and _id is
        /// passed to GameInstance.RegisterNetworkSync.
        /// </summary>
        public void NetworkSyncSetup( LuaTable _self, uint _id )
        {
            var sync = (NetworkSync)_self["inner"];
            _self.Dispose();

            if ( sync.SyncId != uint.MaxValue )
            {
                throw new InvalidOperationException( "Message handler was already registered" );
            }

            GameInstance.RegisterNetworkSync( sync, _id );
        }

        /// <summary>
        /// Message layout: a 0 byte, the sync id as uint, the method name as a string, then the
        /// argument table. A nil _args is written as a single 0 byte, the same as an empty table's
        /// key count.
        /// </summary>
        private void PrepareRemoteMessage( NetOutgoingMessage _msg, uint _uiSyncId, string _strMethodName, LuaTable _args )
        {
            _msg.Write( (byte)0 );
            _msg.Write( _uiSyncId );
            _msg.Write( _strMethodName );
            if ( _args != null )
            {
                WriteRemoteMessageTable( _msg, _args );
                _args.Dispose();
            }
            else
            {
                _msg.Write( (byte)0 );
            }
        }

        /// <summary>
        /// Writes the key count as a byte. For each entry it writes a key-kind byte (1 for a number
        /// key written as a double, 0 for a string key), then an NetworkMessageArgType byte and the
        /// value, recursing for nested tables. {hp = 5} writes 1, 0, "hp", 1, 5.0. Any other value
        /// type, such as a function, throws CraftStudioRuntimeException.
        /// </summary>
        private void WriteRemoteMessageTable( NetOutgoingMessage _msg, LuaTable _table )
        {
            _msg.Write( (byte)_table.Keys.Count );
            foreach ( DictionaryEntry pEntry in _table )
            {
                // Lua numbers arrive as doubles. Any key that is not a double goes through the
                // string cast.
                bool bNumberedEntry = pEntry.Key is double;

                _msg.Write( (byte)( bNumberedEntry ? 1 : 0 ) );
                if ( bNumberedEntry )
                {
                    _msg.Write( (double)pEntry.Key );
                }
                else
                {
                    _msg.Write( (string)pEntry.Key );
                }

                var sArgVal = pEntry.Value as string;
                if ( sArgVal != null )
                {
                    _msg.Write( (byte)NetworkMessageArgType.String );
                    _msg.Write( sArgVal );
                }
                else if ( pEntry.Value is double )
                {
                    _msg.Write( (byte)NetworkMessageArgType.Number );
                    double fNum = (double)pEntry.Value;
                    _msg.Write( fNum );
                }
                else if ( pEntry.Value is bool )
                {
                    _msg.Write( (byte)NetworkMessageArgType.Boolean );
                    bool bNum = (bool)pEntry.Value;
                    _msg.Write( bNum );
                }
                else if ( pEntry.Value is LuaTable )
                {
                    _msg.Write( (byte)NetworkMessageArgType.Table );
                    WriteRemoteMessageTable( _msg, (LuaTable)pEntry.Value );
                }
                else
                {
                    throw new CraftStudioRuntimeException( string.Format( "Unsupported parameter type: {0} for key \"{1}\"", pEntry.Value.GetType(), pEntry.Key ) );
                }
            }
        }

        /// <summary>
        /// Requires a set-up sync and a running server. With _recipients nil, the message goes to
        /// every server connection. Otherwise each value of _recipients is a player id looked up in
        /// NetworkPlayers, and an unknown id throws before anything is sent.
        /// </summary>
        public void NetworkSyncSendMessageToPlayers( LuaTable _self, string _strMethodName, [Optional, DefaultParameterValue( null )] LuaTable _args, [Optional, DefaultParameterValue( null )] LuaTable _recipients, [Optional, DefaultParameterValue(NetDeliveryMethod.ReliableOrdered)] NetDeliveryMethod _method, int _channel = 0 )
        {
            var sync = (NetworkSync)_self["inner"];
            _self.Dispose();

            if ( sync.SyncId == uint.MaxValue )
            {
                throw new InvalidOperationException( "Network sync hasn't be set up" );
            }

            if ( GameInstance.Server == null )
            {
                throw new InvalidOperationException( "Can't send message to players when not running a server" );
            }

            var msg = GameInstance.Server.CreateMessage();
            PrepareRemoteMessage( msg, sync.SyncId, _strMethodName, _args );

            if ( _args != null )
            {
                _args.Dispose();
            }
            
            List<NetConnection> recipients = GameInstance.Server.Connections;
            if ( _recipients != null )
            {
                recipients = new List<NetConnection>();
                foreach ( DictionaryEntry pEntry in _recipients )
                {
                    // Lua numbers arrive as doubles, so each id is narrowed to uint before the
                    // lookup.
                    recipients.Add( GameInstance.NetworkPlayers[(uint)(double)pEntry.Value].Connection );
                }
                _recipients.Dispose();
            }

            GameInstance.Server.SendMessage( msg, recipients, _method, _channel );
        }

        /// <summary>
        /// Requires a set-up sync and a client whose status is Connected.
        /// </summary>
        public void NetworkSyncSendMessageToServer( LuaTable _self, string _strMethodName, [Optional, DefaultParameterValue( null )] LuaTable _args, [Optional, DefaultParameterValue(NetDeliveryMethod.ReliableOrdered)] NetDeliveryMethod _method, int _channel = 0 )
        {
            var sync = (NetworkSync)_self["inner"];
            _self.Dispose();

            if ( sync.SyncId == uint.MaxValue )
            {
                throw new InvalidOperationException( "Network sync hasn't be set up" );
            }

            if ( GameInstance.Client == null || GameInstance.Client.ConnectionStatus != NetConnectionStatus.Connected )
            {
                throw new InvalidOperationException( "Can't send network message to server while disconnected" );
            }

            var msg = GameInstance.Client.CreateMessage();
            PrepareRemoteMessage( msg, sync.SyncId, _strMethodName, _args );

            if ( _args != null )
            {
                _args.Dispose();
            }

            GameInstance.Client.SendMessage( msg, _method, _channel );
        }
    }
}
