/*
 * Builds and holds the Lua state that game scripts run in, and exposes engine features to it as
 * Lua tables. The constructor creates the state and calls SetupAPI, which registers the
 * CraftStudio/CS functions, loads the Lua math files and defines the asset and GameObject wrapper
 * classes, recording each asset type's Lua constructor in maLuaAssetNews. It then wraps each asset
 * listed in OrderedAssetIds in a Lua table through MakeLuaAsset and sorts sound data into OGG or
 * WAV. Script assets run last, each with the global Behavior set to its own asset table.
 * Afterwards, Update passes typed characters to a Lua callback each frame, and Reset clears
 * SceneIdToLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lidgren.Network;
using NLua;
using NLua.Exceptions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using NuclearWinter.Audio;
using NuclearWinter.Input;


namespace CraftStudioRuntime.InGame
{
  [Obfuscation( Exclude = true )]
   internal partial class ScriptAPI
   {
      #region Constructors

      /// <summary>
      /// Order matters here: the type-to-constructor maps must exist before SetupAPI fills them,
      /// and every asset gets its Lua table before any script body runs.
      /// </summary>
      public ScriptAPI( GameInstance _gameInstance )
      {
         GameInstance = _gameInstance;
         Lua = new Lua();
         // NLua passes strings as ASCII unless told otherwise.
         Lua.State.Encoding = System.Text.Encoding.UTF8;
         // SetupAPI stores one Lua New function per asset type in maLuaAssetNews, and MakeLuaAsset
         // later looks them up, so this map has to be created first.
         maLuaAssetNews = new Dictionary< Type, LuaFunction >();
         LuaComponentNews = new Dictionary< Type, LuaFunction >();
         maSoundEffectsByAssetId = new Dictionary< ushort, SoundEffect >();
         maOggSongsByAssetId = new Dictionary< ushort, bool >();

         // SetupAPI is not inside a try, so an exception from any Lua resource file or
         // registration leaves the constructor before any asset is wrapped.
         SetupAPI();

         LuaAssets = new Dictionary< ushort, LuaTable >();

         // convert assets to lua format and run the scripts
         var aScripts = new List< CraftStudioCommon.ProjectData.Script >();

         // Each asset's exact runtime type must have an entry in maLuaAssetNews, or the lookup in
         // MakeLuaAsset throws KeyNotFoundException and construction stops.
         foreach ( ushort id in GameInstance.Game.GamePackage.OrderedAssetIds )
         {
            var asset = GameInstance.Game.GamePackage.Assets[ id ];
            LuaAssets[ asset.Id ] = MakeLuaAsset( asset );

            // Scripts are only collected here and run in the second loop, so a script body that
            // runs at load time finds all asset tables already in LuaAssets.
            var script = asset as CraftStudioCommon.ProjectData.Script;
            if ( script != null )
               aScripts.Add( script );
            else
            {
               var sound = asset as CraftStudioCommon.ProjectData.Sound;
               // A sound with null RawData still gets its Lua table but no entry in either sound
               // map.
               if ( sound != null && sound.RawData != null )
               {
                  // Is the sound content an OGG file ?
                  try
                  {
                     // Building an OggSong only tests whether the data parses as OGG; the song and
                     // stream are disposed at once and only a flag is kept for the asset id.
                     var oStream = new MemoryStream( sound.RawData );
                     var oSong = new OggSong( oStream );
                     oSong.Dispose();
                     oStream.Dispose();

                     // This map only ever stores true, so a missing key means the sound is not
                     // known to be OGG.
                     maOggSongsByAssetId[ asset.Id ] = true;
                  }
                  catch
                  {
                     // Any exception from the OGG attempt lands here, and the same bytes are then
                     // read as WAV; the using block disposes the memory stream once FromStream has
                     // returned.
                     try
                     {
                        // Try to read a wav file
                        using ( var stream = new MemoryStream( sound.RawData ) )
                           maSoundEffectsByAssetId[ asset.Id ] = SoundEffect.FromStream( stream );
                     }
                     catch
                     {
                        // When both formats fail, the error is only written to standard output;
                        // the asset keeps its Lua table and loading goes on with the next asset.
                        System.Console.WriteLine( "Could not load sound effect \"{0}\" ({1}) ", GameInstance.Game.GamePackage.AssetFQNames[ asset.Id ], asset.Id );
                     }
                  }
               }
            }
         }

         foreach ( var script in aScripts )
         {
            // Binding Behavior to the script's own asset table before its code runs makes
            // top-level definitions such as function Behavior:Awake() land in that table rather
            // than in one shared global.
            Lua[ "Behavior" ] = LuaAssets[ script.Id ];
            try
            {
               // Visual scripts are turned into Lua source for the package's ScriptAPIVersion,
               // while text scripts run as written. The second DoString argument is the chunk
               // name, so errors name the script and its id.
               string sCode = script.IsVisual ? script.SerializeToLua( GameInstance.Game.GamePackage.ScriptAPIVersion ) : script.Content;
               Lua.DoString( sCode, string.Format( "Behavior {0} ({1})", GameInstance.Game.GamePackage.AssetFQNames[ script.Id ], script.Id ) );
            }
            catch ( LuaScriptException e )
            {
               // A failing script is logged to standard error and skipped, and the remaining
               // scripts still load. Anything it defined on Behavior before the error stays in its
               // table.
               System.Console.Error.WriteLine( string.Format( "Lua error while loading script \"{0}\" ({1})", GameInstance.Game.GamePackage.AssetFQNames[ script.Id ], script.Id ) );
               System.Console.Error.WriteLine( e.Source + e.Message );
            }
            catch ( Exception e )
            {
               System.Console.Error.WriteLine( string.Format( "Error while loading script \"{0}\" ({1})", GameInstance.Game.GamePackage.AssetFQNames[ script.Id ], script.Id ) );
               System.Console.Error.WriteLine( e.Source + e.Message );
            }
         }
         // Clearing the global after the loop stops later Lua code from writing into the last
         // loaded script's table through Behavior.
         Lua[ "Behavior" ] = null;

         // SceneIdToLoad starts at ushort.MaxValue, the same value Reset restores.
         Reset();
      }

      #endregion
      #region Private Members

      private const ushort StorageFormatVersion = 2;
      private const string RuntimeAppIdentifier = "CraftStudioRuntime";

      // Two LuaFunction objects for one function are equal but hash differently, so all hash alike here.
      private Dictionary< LuaFunction, NetworkMessageSide > maNetworkMessageHandlers = new Dictionary< LuaFunction, NetworkMessageSide >( EqualityComparer< LuaFunction >.Create( ( a, b ) => a.Equals( b ), f => 0 ) );
      /// <summary>
      /// These four are read from the Lua state in SetupAPI after the math files have run, and stay
      /// null until then.
      /// </summary>
      private LuaFunction mLuaVector3New;
      private LuaFunction mLuaQuaternionNew;
      private LuaFunction mLuaPlaneNew;
      private LuaFunction mLuaRayNew;
      /// <summary>
      /// Update calls this once per entered character when it is not null.
      /// </summary>
      private LuaFunction mInputTextEnteredCallback;
      private LuaFunction mNetworkConnectedCallback;
      private LuaFunction mNetworkDisconnectedCallback;
      private LuaFunction mNetworkLatencyUpdatedCallback;
      private LuaFunction mNetworkServerPlayerJoinedCallback;
      private LuaFunction mNetworkServerPlayerLeftCallback;
      private LuaFunction mNetworkServerPlayerLatencyUpdatedCallback;

      /// <summary>
      /// Keyed by exact runtime type, because MakeLuaAsset looks up _asset.GetType(). A subclass
      /// with no entry of its own does not fall back to its base type's constructor.
      /// </summary>
      private Dictionary< Type, LuaFunction > maLuaAssetNews;
      /// <summary>
      /// Holds only sounds that failed the OGG test and then loaded as WAV in the constructor.
      /// </summary>
      private Dictionary< ushort, SoundEffect > maSoundEffectsByAssetId;
      private Dictionary< ushort, bool > maOggSongsByAssetId;
      /// <summary>
      /// Read in SetupGameObjectAPI once the GameObject class table has been defined.
      /// </summary>
      private LuaFunction mLuaGameObjectNew;

      #endregion
      #region Public Properties

      public GameInstance GameInstance { get; private set; }

      public Lua Lua { get; private set; }

      /// <summary>
      /// One wrapper table per asset id, filled by the constructor in OrderedAssetIds order. Each
      /// table holds the C# asset in its inner field.
      /// </summary>
      public Dictionary< ushort, LuaTable > LuaAssets
      {
         get;
         private set;
      }

      /// <summary>
      /// Reset sets this to ushort.MaxValue, and the setter is private to the class.
      /// </summary>
      public ushort SceneIdToLoad
      {
         get;
         private set;
      }

      /// <summary>
      /// Public counterpart of maLuaAssetNews, keyed by C# type and mapped to a Lua constructor. It
      /// is created empty before SetupAPI runs.
      /// </summary>
      public Dictionary< Type, LuaFunction > LuaComponentNews
      {
         get;
         private set;
      }

      #endregion
      #region Public Methods

      /// <summary>
      /// Get path of the specified asset in package
      /// </summary>
      public string GetAssetPathInPackage( LuaTable _luaAsset )
      {
         // The cast throws InvalidCastException when inner holds something that is not an Asset.
         var asset = ( CraftStudioCommon.ProjectData.Asset ) _luaAsset[ "inner" ];
         // Dispose releases this C# handle to the table. The Lua table itself is still referenced
         // from Lua and from LuaAssets.
         _luaAsset.Dispose();
         // The result is the asset's fully qualified name taken from the package, looked up by the
         // id read above.
         return GameInstance.Game.GamePackage.AssetFQNames[ asset.Id ];
      }

      /// <summary>
      /// Update called until game stops.
      /// </summary>
      public void Update( float _fElapsedTime )
      {
         // Each character is sent to the callback as a one-character string. For example, typing
         // "ab" in one frame produces callback("a") and then callback("b").
         IEnumerator<char> enteredChars = GameInstance.Game.InputMgr.EnteredText.GetEnumerator();
         // When no callback is set, the characters are still enumerated but nothing is called.
         while ( enteredChars.MoveNext() )
            if ( mInputTextEnteredCallback != null )
            {
               // Errors are caught for each character, so a Lua error on one character does not
               // skip the rest. Only LuaScriptException is caught; any other exception leaves
               // Update.
               try
               {
                  mInputTextEnteredCallback.Call( enteredChars.Current.ToString() );
               }
               catch ( LuaScriptException e )
               {
                  System.Console.Error.WriteLine( "Lua error in CS.Input.OnTextEntered callback" );
                  System.Console.Error.WriteLine( e.Source + e.Message );
               }
            }
      }

      public void Reset()
      {
         // ushort.MaxValue is the value SceneIdToLoad holds after construction and after every
         // Reset.
         SceneIdToLoad = ushort.MaxValue;
      }

      #endregion
      #region Implementation

      /// <summary>
      /// Wraps one C# asset in a Lua table through the constructor that SetupAssetsAPI recorded for
      /// its exact type.
      /// </summary>
      private LuaTable MakeLuaAsset( CraftStudioCommon.ProjectData.Asset _asset )
      {
         LuaFunction luaAssetNew = maLuaAssetNews[ _asset.GetType() ];
         // The New functions are defined with colon syntax, so the first argument becomes self.
         // Passing null is harmless because New replaces self with a fresh table. [0] takes the
         // first return value, and "as" yields null if it is not a table.
         return luaAssetNew.Call( null, _asset )[ 0 ] as LuaTable;
      }

      /// <summary>
      /// Order matters inside: the math files must run before their New functions are read, Ray.lua
      /// before the Ray methods are added, and Strict.lua only after all API globals exist.
      /// </summary>
      private void SetupAPI()
      {
         // Lua resource files are read from a "Lua" folder under the content root of the runtime
         // path.
         string sLuaResourcesPath = Path.Combine( GameInstance.Game.RuntimePath, GameInstance.Game.Content.RootDirectory, "Lua" );

         // Each RegisterFunction below finds a public method of this class by name. GetMethod
         // returns null for a name that does not exist, so these strings must match the method
         // names exactly.
         Type type = GetType();

         Lua.NewTable( "CraftStudio" );
         // CS and CraftStudio refer to the same table, so tables created later under CS.Network
         // and CS.Web also appear under CraftStudio.
         Lua[ "CS" ] = Lua[ "CraftStudio" ];

         // Game functions
         Lua.RegisterFunction( "CraftStudio.LoadScene", this, type.GetMethod( "LoadScene" ) );
         Lua.RegisterFunction( "CraftStudio.AppendScene", this, type.GetMethod( "AppendScene" ) );
         Lua.RegisterFunction( "CraftStudio.Exit", this, type.GetMethod( "Exit" ) );
         Lua.RegisterFunction( "CraftStudio.Instantiate", this, type.GetMethod( "Instantiate" ) );
         Lua.RegisterFunction( "CraftStudio.Destroy", this, type.GetMethod( "Destroy" ) );
         Lua.RegisterFunction( "CraftStudio.CreateGameObject", this, type.GetMethod( "CreateGameObject" ) );
         Lua.RegisterFunction( "CraftStudio.FindGameObject", this, type.GetMethod( "FindGameObject" ) );
         Lua.RegisterFunction( "CraftStudio.FindAsset", this, type.GetMethod( "FindAsset" ) );
         Lua.RegisterFunction( "CraftStudio.GetRootGameObjects", this, type.GetMethod( "GetRootGameObjects" ) );

         // Math
         Lua.DoFile( Path.Combine( sLuaResourcesPath, Path.Combine( "Math", "Misc.lua" ) ) );
         Lua.DoFile( Path.Combine( sLuaResourcesPath, Path.Combine( "Math", "Vector3.lua" ) ) );
         Lua.DoFile( Path.Combine( sLuaResourcesPath, Path.Combine( "Math", "Quaternion.lua" ) ) );
         Lua.DoFile( Path.Combine( sLuaResourcesPath, Path.Combine( "Math", "Plane.lua" ) ) );
         Lua.DoFile( Path.Combine( sLuaResourcesPath, Path.Combine( "Math", "Ray.lua" ) ) );

         // Packages with ScriptAPIVersion below 3 get Vector3.Forward and Vector3.Left as aliases
         // of the UnitZ and UnitX values defined in Vector3.lua.
         if ( GameInstance.Game.GamePackage.ScriptAPIVersion < 3 )
         {
            Lua[ "Vector3.Forward" ] = Lua[ "Vector3.UnitZ" ];
            Lua[ "Vector3.Left" ] = Lua[ "Vector3.UnitX" ];
         }

         // Read only after the DoFile calls above, because those files define these functions.
         mLuaVector3New = Lua.GetFunction( "Vector3.New" );
         mLuaQuaternionNew = Lua.GetFunction( "Quaternion.New" );
         mLuaPlaneNew = Lua.GetFunction( "Plane.New" );
         mLuaRayNew = Lua.GetFunction( "Ray.New" );

         // NLua puts these C# methods into the Ray table created by Ray.lua, so scripts can call
         // them with colon syntax on any ray.
         Lua.RegisterFunction( "Ray.IntersectsModelRenderer", this, type.GetMethod( "RayIntersectsModelRenderer" ) );
         Lua.RegisterFunction( "Ray.IntersectsMapRenderer", this, type.GetMethod( "RayIntersectsMapRenderer" ) );
         Lua.RegisterFunction( "Ray.IntersectsTextRenderer", this, type.GetMethod( "RayIntersectsTextRenderer" ) );

         // Each wrapper gathers the multiple return values of an intersection call into one table.
         // A nil value simply leaves its field out, so for a miss that returns nil,
         // result.distance reads as nil.
         Lua.DoString( "function Ray:GetModelRendererHitInfo( modelRndr )\n" +
                          "local distance, normal = self:IntersectsModelRenderer( modelRndr )\n" +
                          "return { distance=distance, normal=normal }\n" +
                       "end" );

         Lua.DoString( "function Ray:GetMapRendererHitInfo( mapRndr )\n" +
                          "local distance, normal, hitBlockLocation, adjacentBlockLocation = self:IntersectsMapRenderer( mapRndr )\n" +
                          "return { distance=distance, normal=normal, hitBlockLocation=hitBlockLocation, adjacentBlockLocation=adjacentBlockLocation }\n" +
                       "end" );

         Lua.DoString( "function Ray:GetTextRendererHitInfo( textRndr )\n" +
                          "local distance, normal = self:IntersectsTextRenderer( textRndr )\n" +
                          "return { distance=distance, normal=normal }\n" +
                       "end" );

         Lua.DoString( "function Ray:GetPlaneHitInfo( plane )\n" +
                          "local distance = self:IntersectsPlane( plane )\n" +
                          "return { distance=distance }\n" +
                       "end" );

         // Screen stuff
         Lua.NewTable( "CraftStudio.Screen" );
         Lua.RegisterFunction( "CraftStudio.Screen.GetSize", this, type.GetMethod( "ScreenGetSize" ) );
         Lua.RegisterFunction( "CraftStudio.Screen.SetSize", this, type.GetMethod( "ScreenSetSize" ) );
         Lua.RegisterFunction( "CraftStudio.Screen.SetResizable", this, type.GetMethod( "ScreenSetResizable" ) );

         // Input stuff
         Lua.NewTable( "CraftStudio.Input" );
         Lua.RegisterFunction( "CraftStudio.Input.GetAxisValue", this, type.GetMethod( "InputGetAxis" ) );
         Lua.RegisterFunction( "CraftStudio.Input.IsButtonDown", this, type.GetMethod( "InputIsButtonDown" ) );
         Lua.RegisterFunction( "CraftStudio.Input.WasButtonJustPressed", this, type.GetMethod( "InputWasButtonJustPressed" ) );
         Lua.RegisterFunction( "CraftStudio.Input.WasButtonJustReleased", this, type.GetMethod( "InputWasButtonJustReleased" ) );
         Lua.RegisterFunction( "CraftStudio.Input.SetMouseVisible", this, type.GetMethod( "InputSetMouseVisible" ) );
         Lua.RegisterFunction( "CraftStudio.Input.LockMouse", this, type.GetMethod( "InputLockMouse" ) );
         Lua.RegisterFunction( "CraftStudio.Input.UnlockMouse", this, type.GetMethod( "InputUnlockMouse" ) );
         Lua.RegisterFunction( "CraftStudio.Input.GetMousePosition", this, type.GetMethod( "InputGetMousePosition" ) );
         Lua.RegisterFunction( "CraftStudio.Input.GetMouseDelta", this, type.GetMethod( "InputGetMouseDelta" ) );
         Lua.RegisterFunction( "CraftStudio.Input.OnTextEntered", this, type.GetMethod( "InputOnTextEntered" ) );

         // Storage stuff
         Lua.NewTable( "CraftStudio.Storage" );
         Lua.RegisterFunction( "CraftStudio.Storage.Save", this, type.GetMethod( "StorageSave" ) );
         Lua.RegisterFunction( "CraftStudio.Storage.Load", this, type.GetMethod( "StorageLoad" ) );

         // Audio stuff
         Lua.NewTable( "CraftStudio.Audio" );
         Lua.RegisterFunction( "CraftStudio.Audio.SetMasterVolume", this, type.GetMethod( "AudioSetMasterVolume" ) );
         Lua.RegisterFunction( "CraftStudio.Audio.GetMasterVolume", this, type.GetMethod( "AudioGetMasterVolume" ) );

         // Physics object functions
         Lua.NewTable( "CraftStudio.Physics" );
         Lua.RegisterFunction( "CraftStudio.Physics.SetGravity", this, type.GetMethod( "CSPhysicsSetGravity" ) );
         Lua.RegisterFunction( "CraftStudio.Physics.GetGravity", this, type.GetMethod( "CSPhysicsGetGravity" ) );

         // Network functions
         Lua.NewTable( "CS.Network" );
         Lua.NewTable( "CS.Network.Server" );
         // Exposed as a plain Lua number that scripts can pass when they choose a port.
         Lua[ "CS.Network.DefaultPort" ] = 4233;
         Lua.RegisterFunction( "CS.Network.Server.Start", this, type.GetMethod( "NetworkServerStart" ) );
         Lua.RegisterFunction( "CS.Network.Server.Stop", this, type.GetMethod( "NetworkServerStop" ) );
         Lua.RegisterFunction( "CS.Network.Server.OnPlayerJoined", this, type.GetMethod( "NetworkServerOnPlayerJoined" ) );
         Lua.RegisterFunction( "CS.Network.Server.OnPlayerLeft", this, type.GetMethod( "NetworkServerOnPlayerLeft" ) );
         Lua.RegisterFunction( "CS.Network.Server.OnPlayerLatencyUpdated", this, type.GetMethod( "NetworkServerOnPlayerLatencyUpdated" ) );
         Lua.RegisterFunction( "CS.Network.Server.DisconnectPlayer", this, type.GetMethod( "NetworkServerDisconnectPlayer" ) );

         Lua.RegisterFunction( "CS.Network.Connect", this, type.GetMethod( "NetworkConnect" ) );
         Lua.RegisterFunction( "CS.Network.Disconnect", this, type.GetMethod( "NetworkDisconnect" ) );
         Lua.RegisterFunction( "CS.Network.OnDisconnected", this, type.GetMethod( "NetworkOnDisconnected" ) );
         Lua.RegisterFunction( "CS.Network.OnLatencyUpdated", this, type.GetMethod( "NetworkOnLatencyUpdated" ) );

         Lua.RegisterFunction( "CS.Network.RegisterMessageHandler", this, type.GetMethod( "NetworkRegisterMessageHandler" ) );

         Lua.NewTable( "CS.Network.MessageSide" );
         // The Lua fields hold the C# enum values themselves, so scripts can refer to them by
         // readable names.
         Lua[ "CS.Network.MessageSide.Players" ] = NetworkMessageSide.Players;
         Lua[ "CS.Network.MessageSide.Server" ] = NetworkMessageSide.Server;
         Lua[ "CS.Network.MessageSide.Any" ] = NetworkMessageSide.Any;

         Lua.NewTable( "CS.Network.DeliveryMethod" );
         // Only these three Lidgren delivery methods are exposed to scripts.
         Lua[ "CS.Network.DeliveryMethod.ReliableOrdered" ] = NetDeliveryMethod.ReliableOrdered;
         Lua[ "CS.Network.DeliveryMethod.ReliableSequenced" ] = NetDeliveryMethod.ReliableSequenced;
         Lua[ "CS.Network.DeliveryMethod.UnreliableSequenced" ] = NetDeliveryMethod.UnreliableSequenced;

         // Web functions
         Lua.NewTable( "CS.Web" );
         Lua.RegisterFunction( "CS.Web.Open", this, type.GetMethod( "WebOpen" ) );
         Lua.RegisterFunction( "CS.Web.Get", this, type.GetMethod( "WebGet" ) );
         Lua.RegisterFunction( "CS.Web.Post", this, type.GetMethod( "WebPost" ) );

         Lua.NewTable( "CS.Web.ResponseType" );
         // Response types are exposed by name in the same way as the message sides above.
         Lua[ "CS.Web.ResponseType.Text" ] = WebRequestResponseType.Text;
         Lua[ "CS.Web.ResponseType.JSON" ] = WebRequestResponseType.JSON;

         // Assets
         SetupAssetsAPI();

         // GameObject
         SetupGameObjectAPI();

         // Components
         SetupComponentsAPI();

         // From ScriptAPIVersion 5 on, Strict.lua runs after every API global has been defined.
         // Setting debug to nil then removes the debug library from the global table that scripts
         // see.
         if ( GameInstance.Game.GamePackage.ScriptAPIVersion >= 5 )
         {
            Lua.DoFile( Path.Combine( sLuaResourcesPath, "Strict.lua" ) );
            Lua.DoString( "debug = nil" );
         }
      }

      /// <summary>
      /// Defines one Lua class table per asset kind, records each class's New in maLuaAssetNews,
      /// and attaches C# methods to those tables.
      /// </summary>
      private void SetupAssetsAPI()
      {
         Type type = GetType();

         #region Lua asset creation from C#

         {
            // Template for an asset class; {0} is the class name, and {{ }} escape literal Lua
            // braces for string.Format. For "Sprite" it defines Sprite = {} with Sprite.__index =
            // Sprite, and Sprite:New(inner) returns a table holding inner whose metatable is
            // Sprite. That way asset:GetPathInPackage() finds the registered function on the class
            // table.
            string sNewFormat = "{0} = {{}}\n" +
                "{0}.__index = {0}\n" +
                 "function {0}:New(inner)\n" +
                    "self = setmetatable({{ inner = inner }}, {0})\n" +
                    "self.__index = self\n" +
                    "return self\n" +
                 "end";

            Lua.DoString( string.Format( sNewFormat, "Sprite" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Sprite ) ] = Lua.GetFunction( "Sprite.New" );
            // The same C# method serves every asset class, because it only reads the inner field
            // of the table it receives.
            Lua.RegisterFunction( "Sprite.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );

            Lua.DoString( string.Format( sNewFormat, "Model" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Model ) ] = Lua.GetFunction( "Model.New" );
            Lua.RegisterFunction( "Model.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );

            Lua.DoString( string.Format( sNewFormat, "ModelAnimation" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.ModelAnimation ) ] = Lua.GetFunction( "ModelAnimation.New" );
            Lua.RegisterFunction( "ModelAnimation.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction( "ModelAnimation.GetDuration", this, type.GetMethod( "ModelAnimationGetDuration" ) );

            Lua.DoString( string.Format( sNewFormat, "Map" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Map ) ] = Lua.GetFunction( "Map.New" );
            Lua.RegisterFunction( "Map.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction( "Map.LoadFromPackage", this, type.GetMethod( "MapLoadFromPackage" ) );
            Lua.RegisterFunction( "Map.GetBlockIDAt", this, type.GetMethod( "MapGetBlockIDAt" ) );
            Lua.RegisterFunction( "Map.GetBlockOrientationAt", this, type.GetMethod( "MapGetBlockOrientationAt" ) );
            Lua.RegisterFunction( "Map.SetBlockAt", this, type.GetMethod( "MapSetBlockAt" ) );

            // Every name of BlockOrientation becomes a field of Map.BlockOrientation. Enum.Parse
            // turns the name back into its enum value, so the table follows the enum when members
            // are added.
            Lua.NewTable( "Map.BlockOrientation" );
            Type orientationEnumType = typeof( CraftStudioCommon.ProjectData.BlockOrientation );
            string[] orientationNames = Enum.GetNames( orientationEnumType );
            foreach ( string orientationName in orientationNames )
               Lua[ "Map.BlockOrientation." + orientationName ] = Enum.Parse( orientationEnumType, orientationName );

            // A byte value is exposed here as the block id that scripts use for an empty cell.
            Lua[ "Map.EmptyBlockID" ] = ( byte ) 255;

            Lua.DoString( string.Format( sNewFormat, "TileSet" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.TileSet ) ] = Lua.GetFunction( "TileSet.New" );
            Lua.RegisterFunction( "TileSet.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction( "TileSet.GetBlockTypeShape", this, type.GetMethod( "TileSetGetBlockTypeShape" ) );
            Lua.RegisterFunction( "TileSet.GetTileSize", this, type.GetMethod( "TileSetGetTileSize" ) );

            Lua.NewTable( "TileSet.BlockShape" );
            // TileSet.BlockShape is filled from the BlockShape enum by name, in the same way as
            // Map.BlockOrientation.
            Type shapeEnumType = typeof( CraftStudioCommon.ProjectData.BlockShape );
            string[] shapeNames = Enum.GetNames( shapeEnumType );
            foreach ( string shapeName in shapeNames )
               Lua[ "TileSet.BlockShape." + shapeName ] = Enum.Parse( shapeEnumType, shapeName );

            Lua.DoString( string.Format( sNewFormat, "Scene" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Scene ) ] = Lua.GetFunction( "Scene.New" );
            Lua.RegisterFunction( "Scene.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );

            Lua.DoString( string.Format( sNewFormat, "Script" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Script ) ] = Lua.GetFunction( "Script.New" );
            Lua.RegisterFunction( "Script.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );

            Lua.DoString( string.Format( sNewFormat, "Document" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Document ) ] = Lua.GetFunction( "Document.New" );
            Lua.RegisterFunction( "Document.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );

            Lua.DoString( string.Format( sNewFormat, "Sound" ) );
            // SoundInstance is built from the same template, but it wraps runtime objects rather
            // than package assets.
            Lua.DoString( string.Format( sNewFormat, "SoundInstance" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Sound ) ] = Lua.GetFunction( "Sound.New" );
            // Keying this entry on SoundEffectInstance lets the same type-keyed map wrap a live
            // sound instance in a SoundInstance table.
            maLuaAssetNews[ typeof( SoundEffectInstance ) ] = Lua.GetFunction( "SoundInstance.New" );
            Lua.RegisterFunction( "Sound.GetPathInPackage", this, type.GetMethod( "GetAssetPathInPackage" ) );
            Lua.RegisterFunction( "Sound.Play", this, type.GetMethod( "SoundPlay" ) );
            Lua.RegisterFunction( "Sound.CreateInstance", this, type.GetMethod( "SoundCreateInstance" ) );
            Lua.RegisterFunction( "SoundInstance.Play", this, type.GetMethod( "SoundInstancePlay" ) );
            Lua.RegisterFunction( "SoundInstance.Stop", this, type.GetMethod( "SoundInstanceStop" ) );
            Lua.RegisterFunction( "SoundInstance.Pause", this, type.GetMethod( "SoundInstancePause" ) );
            Lua.RegisterFunction( "SoundInstance.Resume", this, type.GetMethod( "SoundInstanceResume" ) );
            Lua.RegisterFunction( "SoundInstance.SetVolume", this, type.GetMethod( "SoundInstanceSetVolume" ) );
            Lua.RegisterFunction( "SoundInstance.GetVolume", this, type.GetMethod( "SoundInstanceGetVolume" ) );
            Lua.RegisterFunction( "SoundInstance.SetPitch", this, type.GetMethod( "SoundInstanceSetPitch" ) );
            Lua.RegisterFunction( "SoundInstance.GetPitch", this, type.GetMethod( "SoundInstanceGetPitch" ) );
            Lua.RegisterFunction( "SoundInstance.SetPan", this, type.GetMethod( "SoundInstanceSetPan" ) );
            Lua.RegisterFunction( "SoundInstance.GetPan", this, type.GetMethod( "SoundInstanceGetPan" ) );
            Lua.RegisterFunction( "SoundInstance.SetLoop", this, type.GetMethod( "SoundInstanceSetLoop" ) );
            Lua.RegisterFunction( "SoundInstance.GetLoop", this, type.GetMethod( "SoundInstanceGetLoop" ) );
            Lua.RegisterFunction( "SoundInstance.GetState", this, type.GetMethod( "SoundInstanceGetState" ) );
            Lua.NewTable( "SoundInstance.State" );
            // The three SoundState values are exposed so scripts can compare them with a state
            // read from an instance.
            Lua[ "SoundInstance.State.Playing" ] = SoundState.Playing;
            Lua[ "SoundInstance.State.Paused" ] = SoundState.Paused;
            Lua[ "SoundInstance.State.Stopped" ] = SoundState.Stopped;

            // Font gets only a class table and a constructor; no C# methods are attached to it
            // here.
            Lua.DoString( string.Format( sNewFormat, "Font" ) );
            maLuaAssetNews[ typeof( CraftStudioCommon.ProjectData.Font ) ] = Lua.GetFunction( "Font.New" );
         }

         #endregion
      }

      /// <summary>
      /// Defines the GameObject class table and attaches the C# methods that work on game objects.
      /// </summary>
      private void SetupGameObjectAPI()
      {
         Type type = GetType();

         // Unlike the asset template, New here does not set self.__index. Instances get their
         // methods from GameObject through the metatable.
         Lua.DoString( "GameObject = {}\r\n" +
                       "GameObject.__index = GameObject\r\n\r\n" +
                       "function GameObject:New(inner)\r\n" +
                       "    return setmetatable({ inner = inner }, GameObject)\r\n" +
                       "end\r\n\r\n" +
                      "" );

         // Kept so C# code can wrap game objects by calling GameObject.New directly.
         mLuaGameObjectNew = Lua.GetFunction( "GameObject.New" );

         Lua.RegisterFunction( "GameObject.GetName", this, type.GetMethod( "GameObjectGetName" ) );
         Lua.RegisterFunction( "GameObject.SetName", this, type.GetMethod( "GameObjectSetName" ) );

         Lua.RegisterFunction( "GameObject.CreateComponent", this, type.GetMethod( "GameObjectCreateComponent" ) );
         Lua.RegisterFunction( "GameObject.CreateScriptedBehavior", this, type.GetMethod( "GameObjectCreateScriptedBehavior" ) );

         Lua.RegisterFunction( "GameObject.GetComponent", this, type.GetMethod( "GameObjectGetComponent" ) );
         // From ScriptAPIVersion 4 on, GetScriptedBehavior is bound to
         // GameObjectGetScriptedBehavior. Older packages keep the by-name method under that name,
         // and the other method is reachable as GetScriptedBehaviorByScript.
         if ( GameInstance.Game.GamePackage.ScriptAPIVersion >= 4 )
            Lua.RegisterFunction( "GameObject.GetScriptedBehavior", this, type.GetMethod( "GameObjectGetScriptedBehavior" ) );
         else
         {
            Lua.RegisterFunction( "GameObject.GetScriptedBehavior", this, type.GetMethod( "GameObjectGetScriptedBehaviorByScriptName" ) );
            Lua.RegisterFunction( "GameObject.GetScriptedBehaviorByScript", this, type.GetMethod( "GameObjectGetScriptedBehavior" ) );
         }

         Lua.RegisterFunction( "GameObject.SetParent", this, type.GetMethod( "GameObjectSetParent" ) );
         Lua.RegisterFunction( "GameObject.GetParent", this, type.GetMethod( "GameObjectGetParent" ) );
         Lua.RegisterFunction( "GameObject.FindChild", this, type.GetMethod( "GameObjectFindChild" ) );
         Lua.RegisterFunction( "GameObject.GetChildren", this, type.GetMethod( "GameObjectGetChildren" ) );

         // Registered last; like every method in this table, scripts call it with colon syntax so
         // the game object table is the first argument.
         Lua.RegisterFunction( "GameObject.SendMessage", this, type.GetMethod( "GameObjectSendMessage" ) );
      }

      #endregion
   }
}
