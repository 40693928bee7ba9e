/*
 * Gives Lua scripts access to engine services through public methods of the partial ScriptAPI:
 * asset lookup, ray tests against renderers, screen and input queries, save files on disk, master
 * volume, Lidgren networking and HTTP requests. Most methods read plain values out of the Lua
 * tables they are given, dispose those tables, and return new tables built with Lua.NewTable.
 * Callbacks for storage and web calls are called once and then disposed. Network callbacks are
 * kept in fields until they are replaced or reset, and the internal Notify methods call whichever
 * callback is currently stored. Lua errors raised inside any callback are caught and written to
 * standard error, so a failing script callback never reaches the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using NLua;
using NLua.Exceptions;
using CraftStudio.Render;
using CraftStudioRuntime.InGame.Components;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lidgren.Network;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Net;

namespace CraftStudioRuntime.InGame
{
    internal partial class ScriptAPI
    {
        /// <summary>
        /// Scans AssetFQNames for the first entry whose name matches exactly and, when a type name
        /// is given, whose asset's runtime class name also matches; an empty type name accepts any
        /// class. For example, two assets sharing one name but with different classes are told
        /// apart only by the second argument. When nothing matches, First throws and the caller
        /// gets null. The bare catch also turns any other exception raised during the lookup into
        /// null.
        /// </summary>
        public LuaTable FindAsset(string _strAssetFQName, string _strAssetTypeName = "")
        {
            ushort uiIDResult;
            try
            {
                // Find asset from fully qualified name
                uiIDResult = GameInstance.Game.GamePackage.AssetFQNames.First(x => x.Value == _strAssetFQName && (_strAssetTypeName == "" || GameInstance.Game.GamePackage.Assets[x.Key].GetType().Name == _strAssetTypeName)).Key;
            }
            // Asset not found?
            catch
            {
                return null;
            }
            
            // Return LuaAsset
            return LuaAssets[uiIDResult];
        }
        
        /// <summary>
        /// Hands the request straight to the game's Exit; nothing else is cleaned up here.
        /// </summary>
        public void Exit()
        {
            GameInstance.Game.Exit();
        }
        
        /// <summary>
        /// Takes a Lua ray table with position and direction fields and a component table whose
        /// inner field holds the ModelRenderer. Returns the hit distance, or null on a miss, and
        /// sends the normal out as a Lua vector. The ray is moved into the model's local space, so
        /// RayHitTest never has to know about the object's world transform.
        /// </summary>
        public float? RayIntersectsModelRenderer(LuaTable _luaRay, LuaTable _luaModelRenderer, out LuaTable _vLuaNormal)
        {
            // Get C# variables
            Vector3 vRayPosition = UnpackLuaVector3((LuaTable)_luaRay["position"]);
            Vector3 vRayDirection = UnpackLuaVector3((LuaTable)_luaRay["direction"]);
            // The vectors have already been copied out, so the table is disposed here. After this
            // call the script's ray table must not be read through this reference.
            _luaRay.Dispose();
            ModelRenderer xModelRenderer = (ModelRenderer)_luaModelRenderer["inner"];
            _luaModelRenderer.Dispose();
            
            // Prepare result
            float fResultDistance;
            Vector3 vResultNormal;
            
            // Test
            Matrix mInverseMatrix = Matrix.Invert(xModelRenderer.GameObject.Transform.ComputeGlobalMatrix());
            // The position goes through the full matrix, but TransformNormal drops the translation
            // part, so the direction is only rotated and scaled. The direction is not renormalized
            // afterwards.
            Ray xLocalRay = new Ray(Vector3.Transform(vRayPosition, mInverseMatrix), Vector3.TransformNormal(vRayDirection, mInverseMatrix));
            if (xModelRenderer.Renderer.RayHitTest(xLocalRay, out fResultDistance, out vResultNormal))
            {
                // Return normal
                _vLuaNormal = CreateLuaVector3(vResultNormal, true);
                
                // Return distance
                return fResultDistance;
            }
            
            // Return
            _vLuaNormal = null;
            return null;
        }
        
        /// <summary>
        /// Uses the same local-space ray conversion as the model test. On a hit it also returns the
        /// hit block and the adjacent block reported by RayIntersects, each as a table with integer
        /// x, y and z fields. On a miss, every out value and the return value are null.
        /// </summary>
        public float? RayIntersectsMapRenderer(LuaTable _luaRay, LuaTable _luaMapRenderer, out LuaTable _vLuaNormal, out LuaTable _vHitBlockLocation, out LuaTable _vAdjacentBlockLocation)
        {
            // Get C# variables
            Vector3 vRayPosition = UnpackLuaVector3((LuaTable)_luaRay["position"]);
            Vector3 vRayDirection = UnpackLuaVector3((LuaTable)_luaRay["direction"]);
            _luaRay.Dispose();
            MapRenderer xMapRenderer = (MapRenderer)_luaMapRenderer["inner"];
            _luaMapRenderer.Dispose();
            
            // Prepare result
            float fResultDistance;
            Vector3 vResultNormal;
            
            // Test
            Matrix mInverseMatrix = Matrix.Invert(xMapRenderer.GameObject.Transform.ComputeGlobalMatrix());
            Ray xLocalRay = new Ray(Vector3.Transform(vRayPosition, mInverseMatrix), Vector3.TransformNormal(vRayDirection, mInverseMatrix));
            IntVector3 vResultHitBlockLocation;
            IntVector3 vResultAdjacentHitBlockLocation;
            if (xMapRenderer.Renderer.RayIntersects(xLocalRay, out vResultHitBlockLocation, out vResultAdjacentHitBlockLocation, out fResultDistance, out vResultNormal))
            {
                // Return normal
                _vLuaNormal = CreateLuaVector3(vResultNormal, true);
                
                // Return block class base offsetted locations
                vResultHitBlockLocation -= CraftStudioCommon.ProjectData.Map.InitialBlockPosition;
                vResultAdjacentHitBlockLocation -= CraftStudioCommon.ProjectData.Map.InitialBlockPosition;
                // These are plain integer tables rather than vectors from CreateLuaVector3,
                // because block coordinates are IntVector3 values.
                _vHitBlockLocation = Lua.NewTable();
                _vHitBlockLocation["x"] = vResultHitBlockLocation.X; _vHitBlockLocation["y"] = vResultHitBlockLocation.Y; _vHitBlockLocation["z"] = vResultHitBlockLocation.Z;
                _vAdjacentBlockLocation = Lua.NewTable();
                _vAdjacentBlockLocation["x"] = vResultAdjacentHitBlockLocation.X; _vAdjacentBlockLocation["y"] = vResultAdjacentHitBlockLocation.Y; _vAdjacentBlockLocation["z"] = vResultAdjacentHitBlockLocation.Z;
                
                // Return distance
                return fResultDistance;
            }
            
            // Return
            _vLuaNormal = null;
            _vHitBlockLocation = null;
            _vAdjacentBlockLocation = null;
            return null;
        }
        
        /// <summary>
        /// Follows the same path as the model test: read the ray, dispose both tables, convert the
        /// ray into the text renderer's local space, and return the distance and normal, or null
        /// for both.
        /// </summary>
        public float? RayIntersectsTextRenderer(LuaTable _luaRay, LuaTable _luaTextRenderer, out LuaTable _vLuaNormal)
        {
            // Get C# variables
            Vector3 vRayPosition = UnpackLuaVector3((LuaTable)_luaRay["position"]);
            Vector3 vRayDirection = UnpackLuaVector3((LuaTable)_luaRay["direction"]);
            _luaRay.Dispose();
            TextRenderer xTextRenderer = (TextRenderer)_luaTextRenderer["inner"];
            _luaTextRenderer.Dispose();
            
            // Prepare result
            float fResultDistance;
            Vector3 vResultNormal;
            
            // Test
            Matrix mInverseMatrix = Matrix.Invert(xTextRenderer.GameObject.Transform.ComputeGlobalMatrix());
            Ray xLocalRay = new Ray(Vector3.Transform(vRayPosition, mInverseMatrix), Vector3.TransformNormal(vRayDirection, mInverseMatrix));
            if (xTextRenderer.Renderer.RayHitTest(xLocalRay, out fResultDistance, out vResultNormal))
            {
                // Return normal
                _vLuaNormal = CreateLuaVector3(vResultNormal, true);
                
                // Return distance
                return fResultDistance;
            }
            
            // Return
            _vLuaNormal = null;
            return null;
        }
        
        /// <summary>
        /// The GraphicsDeviceManager only applies the new mode on ApplyChanges, which is why both
        /// steps are needed.
        /// </summary>
        public void ScreenSetFullScreen(bool _bFull)
        {
            GameInstance.Game.Graphics.IsFullScreen = _bFull;
            GameInstance.Game.Graphics.ApplyChanges();
        }
        
        /// <summary>
        /// Reads the size of the back buffer the device is using now, rather than the preferred
        /// values set by ScreenSetSize.
        /// </summary>
        public LuaTable ScreenGetSize()
        {
            var luaTable = Lua.NewTable();
            luaTable["x"] = GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            luaTable["y"] = GameInstance.Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            return luaTable;
        }
        
        /// <summary>
        /// Sets both preferred dimensions first and then calls ApplyChanges once, so the buffer is
        /// rebuilt a single time. No range check is done on the values.
        /// </summary>
        public void ScreenSetSize(int _iX, int _iY)
        {
            GameInstance.Game.Graphics.PreferredBackBufferWidth = _iX;
            GameInstance.Game.Graphics.PreferredBackBufferHeight = _iY;
            GameInstance.Game.Graphics.ApplyChanges();
        }

        /// <summary>
        /// Takes effect on the window directly; no ApplyChanges call is involved.
        /// </summary>
        public void ScreenSetResizable(bool _bResizable)
        {
            GameInstance.Game.Window.AllowUserResizing = _bResizable;
        }
        
        /// <summary>
        /// The name must exist in the Axes collection, because it is used directly as an indexer
        /// key.
        /// </summary>
        public float InputGetAxis(string _strAxisName)
        {
            return GameInstance.Input.Axes[_strAxisName].Value;
        }
        
        public bool InputIsButtonDown(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].IsDown;
        }
            
        /// <summary>
        /// This is an edge query, as opposed to the held state returned by InputIsButtonDown. It
        /// uses the same by-name lookup in Buttons.
        /// </summary>
        public bool InputWasButtonJustPressed(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].WasJustPressed;
        }

        public bool InputWasButtonJustReleased(string _strButtonName)
        {
            return GameInstance.Input.Buttons[_strButtonName].WasJustReleased;
        }

        /// <summary>
        /// While the mouse is captured the request is ignored rather than deferred. A visibility
        /// change made while the mouse is locked is therefore lost and has to be repeated after
        /// unlocking.
        /// </summary>
        public void InputSetMouseVisible(bool _bVisible)
        {
            if (!GameInstance.Game.InputMgr.IsMouseCaptured)
                GameInstance.Game.IsMouseVisible = _bVisible;
        }
        
        /// <summary>
        /// The IsMouseCaptured guard makes repeated lock calls no-ops, so CaptureMouse runs only on
        /// the transition into the captured state.
        /// </summary>
        public void InputLockMouse()
        {
            if (!GameInstance.Game.InputMgr.IsMouseCaptured)
                GameInstance.Game.InputMgr.CaptureMouse();
        }

        /// <summary>
        /// The mirror of InputLockMouse: ReleaseMouse runs only when the mouse is currently
        /// captured.
        /// </summary>
        public void InputUnlockMouse()
        {
            if (GameInstance.Game.InputMgr.IsMouseCaptured)
                GameInstance.Game.InputMgr.ReleaseMouse();
        }

        /// <summary>
        /// Returns the current mouse coordinates from the input manager's MouseState as an x/y
        /// table.
        /// </summary>
        public LuaTable InputGetMousePosition()
        {
            LuaTable result = Lua.NewTable();
            result["x"] = GameInstance.Game.InputMgr.MouseState.X;
            result["y"] = GameInstance.Game.InputMgr.MouseState.Y;
            return result;
        }

        /// <summary>
        /// The delta is the current state minus the previous one. For example, a previous X of 100
        /// and a current X of 112 gives x = 12. Moving the other way gives a negative value.
        /// </summary>
        public LuaTable InputGetMouseDelta()
        {
            LuaTable result = Lua.NewTable();
            result["x"] = GameInstance.Game.InputMgr.MouseState.X - GameInstance.Game.InputMgr.PreviousMouseState.X;
            result["y"] = GameInstance.Game.InputMgr.MouseState.Y - GameInstance.Game.InputMgr.PreviousMouseState.Y;
            return result;
        }

        /// <summary>
        /// Replaces the stored callback and disposes the old one first so its Lua reference is
        /// released. Passing nil leaves the field null and removes the handler.
        /// </summary>
        public void InputOnTextEntered(LuaFunction _callback)
        {
            if (mInputTextEnteredCallback != null)
            {
                mInputTextEnteredCallback.Dispose();
            }

            mInputTextEnteredCallback = _callback;
        }
        
        /// <summary>
        /// The identifier is checked against sIdentifierRegex before any file work; a mismatch
        /// throws to the script. A non-null table is written to Storage/&lt;identifier&gt;.cssave,
        /// and a nil table deletes that file instead. Failures from either branch become a table
        /// with a message field. The callback is then called synchronously, exactly once, with that
        /// error or nil, and disposed.
        /// </summary>
        public void StorageSave(string _strIdentifier, LuaTable _table, LuaFunction _callback)
        {
            if (!sIdentifierRegex.IsMatch(_strIdentifier))
            {
                throw new CraftStudioRuntimeException("Invalid identifier: Valid characters are A-Z, a-z, 0-9 and _");
            }
            
            // Create directory
            Directory.CreateDirectory("Storage");
            
            LuaTable luaError = null;

            // The path is relative to the process's current directory, the same one used by
            // CreateDirectory above and by StorageLoad.
            string strFilePath = Path.Combine("Storage", _strIdentifier + ".cssave");

            // Save table
            if (_table != null)
            {
                try
                {
                    // FileMode.Create overwrites any earlier save with the same identifier.
                    using (FileStream fileStream = File.Open(strFilePath, FileMode.Create))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fileStream))
                        {
                            // Write format version identifier
                            writer.Write(StorageFormatVersion);
                            
                            WriteLuaTable(writer, _table, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    luaError = Lua.NewTable();
                    luaError["message"] = e.Message;
                }
                // The table is disposed whether or not the write succeeded.
                _table.Dispose();
            }
            // Delete
            else
            {
                // A missing file is not treated as an error when deleting, so deleting twice still
                // reports success.
                try
                {
                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }
                }
                catch (Exception e)
                {
                    luaError = Lua.NewTable();
                    luaError["message"] = e.Message;
                }
            }
            
            // Call callback
            try
            {
                // The callback receives nil on success, or a table whose message field holds the
                // exception text.
                _callback.Call(luaError);
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine("Lua error in CS.Storage.Save callback");
                Console.Error.WriteLine(e.Source + e.Message);
            }
            // The callback is disposed after its single call, so the script cannot rely on this
            // engine call to keep it alive.
            _callback.Dispose();
        }
        
        /// <summary>
        /// Reads a save written by StorageSave and calls the callback synchronously with (error,
        /// table). A missing file gives (nil, nil), which differs from a failed read only in that
        /// the error is nil. A read failure gives an error table and a nil result.
        /// </summary>
        public void StorageLoad(string _strIdentifier, LuaFunction _callback)
        {
            if (!sIdentifierRegex.IsMatch(_strIdentifier))
            {
                throw new CraftStudioRuntimeException("Invalid identifier: Valid characters are A-Z, a-z, 0-9 and _");
            }
            
            LuaTable luaError = null;
            LuaTable luaResult = null;

            string strFilePath = Path.Combine("Storage", _strIdentifier + ".cssave");
            if (File.Exists(strFilePath))
            {
                // Load file
                try
                {
                    using (FileStream fileStream = File.OpenRead(strFilePath))
                    {
                        using (BinaryReader reader = new BinaryReader(fileStream))
                        {
                            ushort uiFormatVersion = reader.ReadUInt16();
                            // Versions up to the current StorageFormatVersion are accepted. For
                            // example, if the current version were 2, a file marked 3 would throw
                            // here, and that exception is reported through the error table.
                            if (uiFormatVersion > StorageFormatVersion)
                            {
                                throw new NotSupportedException();
                            }
                            
                            // The flag passed to ReadLuaTable is true only for files written with
                            // format version 1.
                            luaResult = ReadLuaTable(reader, uiFormatVersion == 1);
                        }
                    }
                }
                catch (Exception e)
                {
                    luaError = Lua.NewTable();
                    luaError["message"] = e.Message;
                }
            }

            // Call callback
            try
            {
                _callback.Call(luaError, luaResult);
            }
            catch (LuaScriptException e)
            {
                Console.Error.WriteLine("Lua error in CS.Storage.Load callback");
                Console.Error.WriteLine(e.Source + e.Message);
            }
            _callback.Dispose();
        }

        /// <summary>
        /// SoundEffect.MasterVolume is static, so this value applies to all sound effects in the
        /// process.
        /// </summary>
        public void AudioSetMasterVolume(float _fVolume)
        {
            SoundEffect.MasterVolume = _fVolume;
        }

        public float AudioGetMasterVolume()
        {
            return SoundEffect.MasterVolume;
        }


        /// <summary>
        /// Called by NetworkServerStart before a new server is created, and by NetworkServerStop.
        /// </summary>
        private void ResetServer()
        {
            GameInstance.ResetServer();
            // mNetworkServerPlayerJoinedCallback and mNetworkServerPlayerLeftCallback are not reset
        }

        /// <summary>
        /// Disposing and nulling the connect callback means any later NotifyNetworkConnected does
        /// nothing until NetworkConnect stores a new one.
        /// </summary>
        private void ResetClient()
        {
            if (mNetworkConnectedCallback != null)
            {
                mNetworkConnectedCallback.Dispose();
                mNetworkConnectedCallback = null;
            }
            // mNetworkDisconnectedCallback is not reset
            // mNetworkLatencyUpdatedCallback is not reset
            
            GameInstance.ResetClient();
        }


        /// <summary>
        /// Resets any previous server, then starts a Lidgren NetServer on the given port. Clients
        /// must connect with the same RuntimeAppIdentifier for the handshake to succeed. Exceptions
        /// from configuration or Start, such as a port already in use, propagate to the script.
        /// </summary>
        public void NetworkServerStart(int _iPort = 4233)
        {
            ResetServer();
            
            // Can raise exception if failed
            NetPeerConfiguration xConfig = new NetPeerConfiguration(RuntimeAppIdentifier);
            xConfig.Port = _iPort;
            // int.MaxValue removes any practical cap on the number of connected clients.
            xConfig.MaximumConnections = int.MaxValue;
            // Lidgren delivers latency-update messages only when that message type is enabled in
            // the configuration.
            xConfig.EnableMessageType(NetIncomingMessageType.ConnectionLatencyUpdated);
            GameInstance.Server = new NetServer(xConfig);
            GameInstance.Server.Start();
        }

        public void NetworkServerStop()
        {
            ResetServer();
        }


        /// <summary>
        /// Resets the previous client, stores the connect callback, and starts a connection attempt
        /// on the same default port the server uses. Lidgren's Connect only starts the handshake,
        /// so success is reported later through NotifyNetworkConnected. Exceptions thrown by
        /// Connect itself are not raised to the script; they are reported through the disconnected
        /// callback instead.
        /// </summary>
        public void NetworkConnect(string _strHost, int _iPort = 4233, LuaFunction _callback = null)
        {
            ResetClient();
            
            // This assignment must come after ResetClient, because ResetClient disposes whatever
            // callback is stored at that moment.
            mNetworkConnectedCallback = _callback;
            
            // Can raise exception if failed
            NetPeerConfiguration xConfig = new NetPeerConfiguration(RuntimeAppIdentifier);
            xConfig.EnableMessageType(NetIncomingMessageType.ConnectionLatencyUpdated);
            GameInstance.Client = new NetClient(xConfig);
            GameInstance.Client.Start();
            try
            {
                GameInstance.Client.Connect(_strHost, _iPort);
            }
            catch (Exception e)
            {
                // This second reset also disposes the callback stored a few lines above, so it
                // never fires for the failed attempt. The script then gets the exception message
                // through the disconnected callback.
                ResetClient();
                NotifyNetworkDisconnected(e.Message);
            }
        }

        /// <summary>
        /// The callback is not disposed after it runs; it stays stored until the next ResetClient.
        /// </summary>
        internal void NotifyNetworkConnected()
        {
            if (mNetworkConnectedCallback != null)
            {
                try
                {
                    mNetworkConnectedCallback.Call();
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.Connect callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        /// <summary>
        /// Unlike the connect callback, this one survives ResetClient, so it stays registered
        /// across reconnects until it is replaced.
        /// </summary>
        public void NetworkOnLatencyUpdated(LuaFunction _callback)
        {
            if (mNetworkLatencyUpdatedCallback != null)
            {
                mNetworkLatencyUpdatedCallback.Dispose();
            }

            mNetworkLatencyUpdatedCallback = _callback;
        }

        /// <summary>
        /// The latency is passed to Lua unchanged, as a single number argument.
        /// </summary>
        internal void NotifyNetworkLatencyUpdated(float _fLatency)
        {
            if (mNetworkLatencyUpdatedCallback != null)
            {
                try
                {
                    mNetworkLatencyUpdatedCallback.Call(_fLatency);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.OnLatencyUpdated callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        /// <summary>
        /// Disconnecting only resets the client state; it does not call the disconnected callback
        /// itself.
        /// </summary>
        public void NetworkDisconnect()
        {
            ResetClient();
        }

        public void NetworkOnDisconnected(LuaFunction _callback)
        {
            if (mNetworkDisconnectedCallback != null)
            {
                mNetworkDisconnectedCallback.Dispose();
            }

            mNetworkDisconnectedCallback = _callback;
        }

        /// <summary>
        /// Calls the stored disconnected callback, if any, with the reason text as its only
        /// argument.
        /// </summary>
        internal void NotifyNetworkDisconnected(string _strReason)
        {
            if (mNetworkDisconnectedCallback != null)
            {
                try
                {
                    mNetworkDisconnectedCallback.Call(_strReason);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.OnDisconnected callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }


        public void NetworkServerOnPlayerJoined(LuaFunction _callback)
        {
            if (mNetworkServerPlayerJoinedCallback != null)
            {
                mNetworkServerPlayerJoinedCallback.Dispose();
            }

            mNetworkServerPlayerJoinedCallback = _callback;
        }

        /// <summary>
        /// Builds a fresh table for each call, with the player's id, name and authentication flag.
        /// </summary>
        internal void NotifyNetworkServerPlayerJoined(NetworkGamePlayer _player)
        {
            if (mNetworkServerPlayerJoinedCallback != null)
            {
                var luaPlayer = Lua.NewTable();
                luaPlayer["id"] = _player.PlayerId;
                luaPlayer["name"] = _player.Name;
                luaPlayer["authenticated"] = _player.IsAuthenticated;
                
                try
                {
                    mNetworkServerPlayerJoinedCallback.Call(luaPlayer);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.Server.OnPlayerJoined callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        public void NetworkServerOnPlayerLatencyUpdated(LuaFunction _callback)
        {
            if (mNetworkServerPlayerLatencyUpdatedCallback != null)
            {
                mNetworkServerPlayerLatencyUpdatedCallback.Dispose();
            }

            mNetworkServerPlayerLatencyUpdatedCallback = _callback;
        }

        /// <summary>
        /// Passes the player's id and latency as two separate arguments rather than as a table.
        /// </summary>
        internal void NotifyNetworkServerPlayerLatencyUpdated(NetworkGamePlayer _player, float _fLatency)
        {
            if (mNetworkServerPlayerLatencyUpdatedCallback != null)
            {
                try
                {
                    mNetworkServerPlayerLatencyUpdatedCallback.Call(_player.PlayerId, _fLatency);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.Server.OnPlayerLatencyUpdated callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        /// <summary>
        /// Looks the player up by id in NetworkPlayers and disconnects that connection with the
        /// given reason. An unknown id throws a runtime exception back to the script.
        /// </summary>
        public void NetworkServerDisconnectPlayer(uint _uiPlayerId, string _strReason = "")
        {
            NetworkGamePlayer player;
            if (GameInstance.NetworkPlayers.TryGetValue(_uiPlayerId, out player))
            {
                player.Connection.Disconnect(_strReason);
            }
            else
            {
                throw new CraftStudioRuntimeException(string.Format("Could not find player to disconnect (id {0})", _uiPlayerId));
            }
        }

        public void NetworkServerOnPlayerLeft(LuaFunction _callback)
        {
            if (mNetworkServerPlayerLeftCallback != null)
            {
                mNetworkServerPlayerLeftCallback.Dispose();
            }

            mNetworkServerPlayerLeftCallback = _callback;
        }

        /// <summary>
        /// Only the player id is handed to the Lua callback.
        /// </summary>
        internal void NotifyNetworkServerPlayerLeft(NetworkGamePlayer _player, string _strReason)
        {
            if (mNetworkServerPlayerLeftCallback != null)
            {
                try
                {
                    mNetworkServerPlayerLeftCallback.Call(_player.PlayerId);
                }
                catch (LuaScriptException e)
                {
                    Console.Error.WriteLine("Lua error in CS.Network.Server.OnPlayerLeft callback");
                    Console.Error.WriteLine(e.Source + e.Message);
                }
            }
        }

        /// <summary>
        /// Handlers are keyed by the function object. Registering a function that is already
        /// present throws instead of silently overwriting the side it was registered for.
        /// </summary>
        public void NetworkRegisterMessageHandler(LuaFunction _function, NetworkMessageSide _side)
        {
            if (maNetworkMessageHandlers.ContainsKey(_function))
            {
                throw new InvalidOperationException("Message handler was already registered");
            }

            maNetworkMessageHandlers[_function] = _side;
        }

        /// <summary>
        /// Only http, https and craftstudio addresses are opened. Any other string is ignored
        /// without an error.
        /// </summary>
        public void WebOpen(string _strUrl)
        {
            if (_strUrl.StartsWith("http://") || _strUrl.StartsWith("https://") || _strUrl.StartsWith("craftstudio://"))
            {
                // A URL opens through the shell only when asked, since .NET Core.
                Process.Start(new ProcessStartInfo(_strUrl) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// When data is given, it is turned into a query string and appended after a question mark.
        /// For example, {q = "a b", n = 2} becomes ?q=a%20b&amp;n=2, though the pair order follows
        /// table enumeration. The request runs asynchronously, and the callback is called once when
        /// it completes and is then disposed.
        /// </summary>
        public void WebGet(string _strUrl, LuaTable _data, WebRequestResponseType _responseType, LuaFunction _callback)
        {
            string strUrl = _strUrl;
            if (_data != null)
            {
                strUrl += "?" + NameValueCollectionToUrlEncodedString(GetLuaTableAsNamedValueCollection(_data));
                _data.Dispose();
            }
            
            WebClient client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;
            // Completion handler: a transport error becomes a table with a message field. When
            // JSON is requested and text arrived, the text is converted with JSONToLua. A parse
            // failure replaces the error and leaves the data nil.
            client.DownloadStringCompleted += (sender, e) =>
            {
                LuaTable luaError = null;
                string strResult = null;
                if (e.Error != null)
                {
                    luaError = Lua.NewTable();
                    luaError["message"] = e.Error.Message;
                }
                else
                {
                    strResult = e.Result;
                }
                
                // JSON conversion is attempted only when text arrived, so on a transport error the
                // callback gets (error, nil) for either response type.
                if (strResult != null && _responseType == WebRequestResponseType.JSON)
                {
                    object luaJSON = null;
                    try
                    {
                        luaJSON = JSONToLua(strResult);
                    }
                    catch (Exception exception)
                    {
                        luaError = Lua.NewTable();
                        luaError["message"] = exception.Message;
                    }
                    
                    try
                    {
                        _callback.Call(luaError, luaJSON);
                    }
                    catch (LuaScriptException exception)
                    {
                        Console.Error.WriteLine("Lua error in CS.Web.Get callback");
                        Console.Error.WriteLine(exception.Source + exception.Message);
                    }
                }
                else
                {
                    try
                    {
                        _callback.Call(luaError, strResult);
                    }
                    catch (LuaScriptException exception)
                    {
                        Console.Error.WriteLine("Lua error in CS.Web.Get callback");
                        Console.Error.WriteLine(exception.Source + exception.Message);
                    }
                }
                
                _callback.Dispose();
            };
            client.DownloadStringAsync(new Uri(strUrl));
        }

        /// <summary>
        /// Joins escaped key=value pairs with '&amp;'. The separator starts empty, so no '&amp;'
        /// comes before the first pair. For example, keys a and b with values 1 and x y give
        /// a=1&amp;b=x%20y. An empty collection gives an empty string.
        /// </summary>
        private string NameValueCollectionToUrlEncodedString(NameValueCollection _collection)
        {
            StringBuilder sb = new StringBuilder();
            string strSeparator = "";

            foreach (string strKey in _collection.AllKeys)
            {
                sb.Append(strSeparator);
                sb.Append(Uri.EscapeDataString(strKey));
                sb.Append("=");
                sb.Append(Uri.EscapeDataString(_collection[strKey]));

                strSeparator = "&";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends the table's fields as a form POST through UploadValuesAsync, or an empty form when
        /// data is nil. The response arrives as bytes and is decoded as UTF-8 explicitly before any
        /// JSON conversion. After that, the callback handling matches WebGet.
        /// </summary>
        public void WebPost(string _strUrl, LuaTable _data, WebRequestResponseType _responseType, LuaFunction _callback)
        {
            WebClient client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;
            client.UploadValuesCompleted += (sender, e) =>
            {
                LuaTable luaError = null;
                string strResult = null;
                if (e.Error != null)
                {
                    luaError = Lua.NewTable();
                    luaError["message"] = e.Error.Message;
                }
                else
                {
                    strResult = System.Text.Encoding.UTF8.GetString(e.Result);
                }

                if (strResult != null && _responseType == WebRequestResponseType.JSON)
                {
                    object luaJSON = null;
                    try
                    {
                        luaJSON = JSONToLua(strResult);
                    }
                    catch (Exception exception)
                    {
                        luaError = Lua.NewTable();
                        luaError["message"] = exception.Message;
                    }

                    try
                    {
                        _callback.Call(luaError, luaJSON);
                    }
                    catch (LuaScriptException exception)
                    {
                        Console.Error.WriteLine("Lua error in CS.Web.Post callback");
                        Console.Error.WriteLine(exception.Source + exception.Message);
                    }
                }
                else
                {
                    try
                    {
                        _callback.Call(luaError, strResult);
                    }
                    catch (LuaScriptException exception)
                    {
                        Console.Error.WriteLine("Lua error in CS.Web.Post callback");
                        Console.Error.WriteLine(exception.Source + exception.Message);
                    }
                }
                
                _callback.Dispose();
            };

            if (_data != null)
            {
                client.UploadValuesAsync(new Uri(_strUrl), GetLuaTableAsNamedValueCollection(_data));
            }
            else
            {
                client.UploadValuesAsync(new Uri(_strUrl), new NameValueCollection());
            }
        }

        /// <summary>
        /// Flattens one level of a Lua table into string pairs. Strings pass through unchanged,
        /// numbers use invariant formatting, and booleans become true or false. Other values, such
        /// as nested tables or functions, are skipped. Keys are converted with ToString.
        /// </summary>
        private NameValueCollection GetLuaTableAsNamedValueCollection(LuaTable _table)
        {
            NameValueCollection result = new NameValueCollection();
            foreach (KeyValuePair<object, object> entry in _table)
            {
                string strValue = entry.Value as string;
                if (strValue == null)
                {
                    if (entry.Value is double || entry.Value is long)
                    {
                        // Write as double with dot (.) as decimal point for portability between locales
                        strValue = Convert.ToDouble(entry.Value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    }
                    else if (entry.Value is bool)
                    {
                        strValue = (bool)entry.Value ? "true" : "false";
                    }
                }

                if (strValue != null)
                {
                    result[entry.Key.ToString()] = strValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Converts JSON text into Lua values in a single pass over the tokens. It keeps a stack of
        /// open tables and a parallel list of counters: 0 marks an object that is filled by the
        /// last property name, and a positive number is the next 1-based array slot. For example,
        /// [10,{"a":true}] pushes the array with counter 1, stores 10 at slot 1, creates the object
        /// and stores it at slot 2, then sets its a field to true.
        /// </summary>
        private object JSONToLua(string _strJSON)
        {
            object result = null;
            Stack<LuaTable> tables = new Stack<LuaTable>();
            string strKey = "";
            List<int> indexes = new List<int>();
            using (JsonTextReader reader = new JsonTextReader(new StringReader(_strJSON)))
            {
                // Without this setting, date-like strings would arrive as Date tokens, which the
                // switch below rejects.
                reader.DateParseHandling = DateParseHandling.None;
                while (reader.Read())
                {
                    object value = null;
                    
                    // Current and iIndex describe the enclosing table as it was before this token.
                    // A start token therefore stores its new table into the parent.
                    int iCurrentTable = tables.Count - 1;
                    LuaTable current = iCurrentTable >= 0 ? tables.Peek() : null;
                    // The counters list always has one entry per stacked table, so index
                    // iCurrentTable refers to the table on top of the stack.
                    int iIndex = iCurrentTable >= 0 ? indexes[iCurrentTable] : 0;

                    if (reader.Value == null)
                    {
                        switch (reader.TokenType)
                        {
                            case JsonToken.StartObject:
                                // Create table
                                LuaTable objectTable = Lua.NewTable();
                                
                                // Save it
                                tables.Push(objectTable);
                                
                                // Reset counter
                                indexes.Add(0);
                                
                                value = objectTable;
                                break;
                            case JsonToken.StartArray:
                                // Create table
                                LuaTable arrayTable = Lua.NewTable();
                                
                                // Save it
                                tables.Push(arrayTable);
                                
                                // Reset counter
                                indexes.Add(1);
                                
                                value = arrayTable;
                                break;
                            case JsonToken.EndObject:
                            case JsonToken.EndArray:
                                // Table is done, remove it
                                tables.Pop();
                                // iCurrentTable is the index of the table being closed, so the
                                // stack and the counters stay the same depth.
                                indexes.RemoveAt(iCurrentTable);
                                continue;
                            case JsonToken.Null:
                            case JsonToken.Undefined:
                                value = null;
                                break;
                            default:
                                throw new NotSupportedException("Unsupported value-less token: " + reader.TokenType.ToString());
                        }
                    }
                    else
                    {
                        switch (reader.TokenType)
                        {
                            // A property name only records the key for the next value; continue
                            // skips the append step.
                            case JsonToken.PropertyName:
                                strKey = (string)reader.Value;
                                continue;
                            // Scalars are stored exactly as the JSON reader produced them.
                            case JsonToken.Integer:
                            case JsonToken.Float:
                            case JsonToken.String:
                            case JsonToken.Boolean:
                                value = reader.Value;
                                break;
                            case JsonToken.Comment:
                            case JsonToken.Raw:
                            default:
                                throw new NotSupportedException("Unsupported value token: " + reader.TokenType.ToString());
                        }
                    }
                    
                    // Append value
                    if (current != null)
                    {
                        // A positive counter means an array. The counter advances even for a JSON
                        // null, so later elements keep their positions.
                        if (iIndex > 0)
                        {
                            // Store in table
                            current[iIndex] = value;
                            // Increment counter
                            indexes[iCurrentTable] = indexes[iCurrentTable] + 1;
                        }
                        else
                        {
                            // Store in table
                            current[strKey] = value;
                        }
                    }
                    else
                    {
                        // With no enclosing table, the value is the root. For containers this
                        // happens at the start token, and the same table is then filled in place.
                        result = value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the ModelAnimation from the inner field, disposes the table and scales Duration by
        /// a fixed factor. For example, a Duration of 60 returns about 2.0.
        /// </summary>
        public float ModelAnimationGetDuration(LuaTable _self)
        {
            var animation = (ModelAnimation)_self["inner"];
            _self.Dispose();
            return animation.Duration * 0.033333335f;
        }
    }
}
