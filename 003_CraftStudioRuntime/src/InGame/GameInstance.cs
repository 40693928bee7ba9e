/*
 * Holds the runtime state of a running game and drives one frame of it. The constructor builds the
 * input, scripting, rendering and texture-cache objects once. LoadScene replaces the node tree of
 * game objects from a scene asset, creating runtime components through reflection and then calling
 * Awake and WarmUp. Update runs in a fixed order: input, any scene switch requested by scripts,
 * network message pumping, a snapshot of all objects, pending component starts, object and script
 * updates, deferred destruction, a physics step and the renderer update. Starts and destruction
 * are queued through the Mark methods and applied at set points in Update, after the per-object
 * updates rather than during them.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CraftStudio.Render;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CraftStudioCommon.ProjectData;

using BulletSharp;
using Vector3 = Microsoft.Xna.Framework.Vector3;

using Lidgren.Network;

using NLua;

//A game instance stores everything that is needed to run a game: assets, components, etc.
namespace CraftStudioRuntime.InGame
{
    class GameInstance
    {
        public CraftStudioRuntime Game { get; private set; }

        public NodeTree<GameObject> NodeTree { get; private set; }

        public ScriptAPI ScriptAPI { get; private set; }
        public GameInput Input { get; private set; }

        public readonly TextureCache<ushort> AssetTextureCache;

        public Renderer Renderer { get; private set; }

        public List<Components.Camera> ActiveCameras { get; private set; }

        public DiscreteDynamicsWorld PhysicsWorld { get; private set; }
        public BroadphaseInterface PhysicsBroadphase { get; private set; }

        /// <summary>
        /// Kept apart from the physics world, so a value set before CreatePhysicsWorld, or after
        /// Clear drops the world, is applied when the next world is created.
        /// </summary>
        private Vector3 mPhysicsGravity;
        /// <summary>
        ///     World Up is (0, 1, 0).
        ///     Gravity must be specified in meters per second. Default: (0, -10, 0).
        /// </summary>
        public Vector3 PhysicsGravity
        {
            get { return mPhysicsGravity; }
            set
            {
                mPhysicsGravity = value;
                if (PhysicsWorld != null)
                {
                    PhysicsWorld.Gravity = mPhysicsGravity;
                }
            }
        }

        /// <summary>
        /// Next id handed to a connecting player. It only increases while a server runs and goes
        /// back to 0 in ResetServer.
        /// </summary>
        private uint muiNextNetworkPlayerId;

        public NetServer Server;
        public NetClient Client;

        public Dictionary<uint, NetworkGamePlayer> NetworkPlayers { get; private set; }
        /// <summary>
        /// Maps a sync id to its NetworkSync component. HandleRemoteMessage uses it to route a
        /// message to the component's game object.
        /// </summary>
        private Dictionary<uint, Components.NetworkSync> maNetworkSyncs;

        /// <summary>
        /// Snapshot of every game object in the node tree. It is rebuilt in each Update before
        /// components are started and objects are updated.
        /// </summary>
        private List<GameObject> mlCachedGameObjects;
        private List<Components.Component> mlComponentsToBeStarted;
        /// <summary>
        /// These are sets, so marking the same object or component twice before the next
        /// destruction pass queues it only once.
        /// </summary>
        private HashSet<GameObject> mlPendingDestroyedGameObjects;
        private HashSet<Components.Component> mlPendingDestroyedComponents;

        /// <summary>
        /// Each call returns a new read-only wrapper over the same list, so it shows later changes
        /// instead of holding a copy.
        /// </summary>
        public ReadOnlyCollection<GameObject> CachedGameObjects { get { return mlCachedGameObjects.AsReadOnly(); } }

        public void MarkComponentToBeStarted(Components.Component _component)
        {
            mlComponentsToBeStarted.Add(_component);
        }

        /// <summary>
        /// The object is flagged at once, but its removal from the tree waits for the destruction
        /// pass in Update.
        /// </summary>
        public void MarkGameObjectForDestruction(GameObject _gameObject)
        {
            _gameObject.MarkDestructionPending();
            mlPendingDestroyedGameObjects.Add(_gameObject);
        }

        /// <summary>
        /// Taking it out of the start queue means a component destroyed before it was started never
        /// receives Start.
        /// </summary>
        public void MarkComponentForDestruction(Components.Component _component)
        {
            mlPendingDestroyedComponents.Add(_component);
            mlComponentsToBeStarted.Remove(_component);
        }

        // maintain an association between loaded asset and components that uses it
        private Dictionary<ushort, List<Components.Component>> maComponentsByAssetId = new Dictionary<ushort, List<Components.Component>>();

        /// <summary>
        /// Adds without checking for duplicates. A component registered twice appears twice and
        /// needs two ClearAssetUsedByComponent calls.
        /// </summary>
        public void MarkAssetUsedByComponent(ushort _uiAssetId, Components.Component _component)
        {
            List<Components.Component> lComponents;
            if (!maComponentsByAssetId.TryGetValue(_uiAssetId, out lComponents))
            {
                lComponents = new List<Components.Component>();
                maComponentsByAssetId[_uiAssetId] = lComponents;
            }
            lComponents.Add(_component);
        }

        /// <summary>
        /// The asset id must already be registered, since the dictionary indexer throws
        /// KeyNotFoundException otherwise. The entry is removed once its list is empty, so
        /// GetComponentsUsingAsset then returns null rather than an empty list.
        /// </summary>
        public void ClearAssetUsedByComponent(ushort _uiAssetId, Components.Component _component)
        {
            List<Components.Component> lComponents = maComponentsByAssetId[_uiAssetId];
            lComponents.Remove(_component);
            if (lComponents.Count == 0)
            {
                maComponentsByAssetId.Remove(_uiAssetId);
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, or null when no component uses the asset.
        /// </summary>
        public List<Components.Component> GetComponentsUsingAsset(ushort _uiAssetId)
        {
            List<Components.Component> lComponents = null;
            maComponentsByAssetId.TryGetValue(_uiAssetId, out lComponents);
            return lComponents;
        }
        #region Construction and initialization

        /// <summary>
        /// GameRenderer needs Renderer to exist because its base constructor takes it. NodeTree
        /// stays null until LoadScene, and Update walks it, so a scene must be loaded before the
        /// first Update.
        /// </summary>
        public GameInstance(CraftStudioRuntime _game)
        {
            Game = _game;

            Input = new GameInput(this);
            // PhysicsWorld is still null here, so the setter only stores the value.
            PhysicsGravity = new Vector3(0.0f, -10.0f, 0.0f);
            ScriptAPI = new ScriptAPI(this);

            Renderer = new Renderer(Game, Game.Content);
            Renderer.Renderable = new GameRenderer(this);

            AssetTextureCache = new TextureCache<ushort>(Game.GraphicsDevice);

            ActiveCameras = new List<Components.Camera>();

            mlCachedGameObjects = new List<GameObject>();
            mlComponentsToBeStarted = new List<Components.Component>();
            mlPendingDestroyedGameObjects = new HashSet<GameObject>();
            mlPendingDestroyedComponents = new HashSet<Components.Component>();

            muiNextNetworkPlayerId = 0;
            NetworkPlayers = new Dictionary<uint, NetworkGamePlayer>();
            maNetworkSyncs = new Dictionary<uint, Components.NetworkSync>();
        }

        /// <summary>
        /// Shuts down the client and then the server. Each call does nothing when that peer is not
        /// running.
        /// </summary>
        public void OnExiting()
        {
            ResetClient();
            ResetServer();
        }

        public void LoadScene(ushort _uiSceneId)
        {
            // The previous scene is torn down first, including its physics world, so components of
            // the new scene start without one.
            Clear();

            Scene scene;
            if (!Game.GamePackage.TryGetAsset(_uiSceneId, out scene))
            {
                throw new CraftStudioRuntimeException(string.Format("Could not get scene {0}", _uiSceneId));
            }

            NodeTree = new NodeTree<GameObject>(scene.NodeTree.NextNodeId);

            List<GameObject> lNewGameObjects = new List<GameObject>();
            scene.NodeTree.Walk((_node) =>
            {
                GameObject go = new GameObject(this, _node.NodeId, _node.ParentNodeId, _node.Name);
                NodeTree.AddNode(go);
                lNewGameObjects.Add(go);

                foreach (CraftStudioCommon.ProjectData.Components.Component component in _node.AllComponents)
                {
                    // Each project-data component type is mapped through Component.Instances to a
                    // runtime type. That type must have a constructor taking a GameObject and the
                    // data type. A type with no mapping throws KeyNotFoundException.
                    Type componentType = component.GetType();
                    Type instanceType = Components.Component.Instances[componentType];
                    ConstructorInfo constructor = instanceType.GetConstructor(new Type[] { typeof(GameObject), componentType });
                    Components.Component lGameComponent = (Components.Component)constructor.Invoke(new object[] { go, component });
                    // some components might be blueprint-information only that are never used at runtime and therefore have no lua counterpart
                    if (lGameComponent.LuaSelf != null)
                    {
                        go.AddComponent(lGameComponent);
                        mlComponentsToBeStarted.Add(lGameComponent);
                    }
                }
            });
            // Every new object is awakened before any of them is warmed up. Start comes later,
            // from the start queue in the first Update.
            foreach (GameObject go in lNewGameObjects)
            {
                go.Awake();
            }
            foreach (GameObject go in lNewGameObjects)
            {
                go.WarmUp();
            }

            Game.ResetElapsedTime();
        }

        /// <summary>
        /// OnDestroy runs on every object of the old tree before the tree is emptied. After the
        /// queues and physics references are dropped, the Lua and .NET garbage collectors run so
        /// the old scene's objects on both sides can be reclaimed.
        /// </summary>
        private void Clear()
        {
            if (NodeTree != null)
            {
                NodeTree.Walk((GameObject node) => node.OnDestroy());
                NodeTree.Clear();
            }
            ActiveCameras.Clear();
            Renderer.Cameras.Clear();
            mlCachedGameObjects.Clear();
            mlComponentsToBeStarted.Clear();
            mlPendingDestroyedGameObjects.Clear();
            mlPendingDestroyedComponents.Clear();
            PhysicsWorld = null;
            PhysicsBroadphase = null;
            ScriptAPI.Lua.DoString("collectgarbage()");
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Creates a world only when none exists, so a scene keeps one world until Clear sets it to
        /// null. The broadphase covers a cube from -1000 to 1000 on each axis, and the world takes
        /// the stored gravity.
        /// </summary>
        public void CreatePhysicsWorld()
        {
            if (PhysicsWorld == null)
            {
                CollisionConfiguration lFullCollisionConfiguration = new DefaultCollisionConfiguration();
                CollisionDispatcher lCollisionDispatcher = new CollisionDispatcher(lFullCollisionConfiguration);
                Vector3 lCornerMin = new Vector3(-1000, -1000, -1000), lCornerMax = -lCornerMin;
                PhysicsBroadphase = new AxisSweep3(lCornerMin, lCornerMax);
                PhysicsWorld = new DiscreteDynamicsWorld(lCollisionDispatcher, PhysicsBroadphase, null, lFullCollisionConfiguration);
                PhysicsWorld.Gravity = PhysicsGravity;
            }
        }
        #endregion

        #region Update
        public void Update(float _fElapsedTime)
        {
            Input.Update(_fElapsedTime);
            
            // a new scene needs to be loaded
            if (ScriptAPI.SceneIdToLoad != ushort.MaxValue)
            {
                LoadScene(ScriptAPI.SceneIdToLoad);
                ScriptAPI.Reset();
                Game.ResetElapsedTime();
            }

            DoNetworking();

            // The snapshot fixes which objects update this frame. The foreach below iterates this
            // list, so it must not change during the updates.
            mlCachedGameObjects.Clear();
            NodeTree.Walk((_gameObject) =>
            {
                mlCachedGameObjects.Add(_gameObject);
            });

            // Call the start event of components that are not already started
            for (int i = 0; i < mlComponentsToBeStarted.Count; )
            {
                Components.Component component = mlComponentsToBeStarted[i];
                // Contains is a linear search of the snapshot, so this step costs queued
                // components times objects.
                if (!CachedGameObjects.Contains(component.GameObject))
                {
                    // Component was destroyed
                    i++;
                }
                else
                {
                    component.Start();
                    mlComponentsToBeStarted.RemoveAt(i);
                }
            }

            // Update the objects
            foreach (GameObject gameObject in CachedGameObjects)
            {
                gameObject.Update(_fElapsedTime);
            }

            ScriptAPI.Update(_fElapsedTime);

            // Destroy the objects that need to be destroyed
            foreach (Components.Component component in mlPendingDestroyedComponents)
            {
                DestroyComponent(component);
            }
            mlPendingDestroyedComponents.Clear();
            foreach (GameObject gameObject in mlPendingDestroyedGameObjects)
            {
                // A child marked with its parent is already gone with it, its node deleted.
                if (gameObject.NodeTree != null)
                    DestroyGameObjectRecursive(gameObject);
            }
            mlPendingDestroyedGameObjects.Clear();

            // The physics world advances 1/60 s per frame regardless of _fElapsedTime. At 30
            // frames per second, the simulation runs at half speed.
            if (PhysicsWorld != null)
            {
                // Progress the physics simulation at a constant rate
                PhysicsWorld.StepSimulation(1.0f / 60.0f);
            }

            Renderer.Update(_fElapsedTime);
        }

        /// <summary>
        /// The loop re-reads Children[0] after each recursive call and relies on the child's node
        /// deletion to remove it from this list. Children are therefore destroyed depth-first
        /// before the parent's own OnDestroy and node deletion.
        /// </summary>
        private void DestroyGameObjectRecursive(GameObject _gameObject)
        {
            while (_gameObject.Children.Count > 0)
            {
                DestroyGameObjectRecursive(_gameObject.Children[0]);
            }
            _gameObject.OnDestroy();
            NodeTree.DeleteNode(_gameObject.NodeId);
            mlCachedGameObjects.Remove(_gameObject);
        }

        private void DestroyComponent(Components.Component _component)
        {
            _component.OnDestroy();
            _component.GameObject.RemoveComponent(_component);
        }
        #endregion
        #region Draw
        /// <summary>
        /// Unbinds the vertex buffer after the renderer draws, so no scene buffer stays set on the
        /// device.
        /// </summary>
        public void Draw()
        {
            Renderer.Draw();
            Game.GraphicsDevice.SetVertexBuffer(null);
        }
        #endregion

        #region Networking 
        /// <summary>
        /// Empties every queued message from the server and then from the client within one frame.
        /// Script callbacks run inline while messages are handled.
        /// </summary>
        private void DoNetworking()
        {
            NetIncomingMessage lMessage;

            while (Server != null && (lMessage = Server.ReadMessage()) != null)
            {
                // A connection's Tag holds its player once it has reached Connected. For
                // connections that never did, or messages with no sender connection, this yields
                // null.
                NetworkGamePlayer lRemoteGamePlayer = (NetworkGamePlayer)lMessage.SenderConnection?.Tag;
                switch (lMessage.MessageType)
                {
                    case NetIncomingMessageType.StatusChanged:
                        NetConnectionStatus lStatusChanged = (NetConnectionStatus)lMessage.ReadByte();
                        switch (lStatusChanged)
                        {
                            case NetConnectionStatus.Connected:
                                // A Connected message creates the player and tags the connection,
                                // so later messages from it find the player through Tag. Nothing
                                // here names or authenticates a player.
                                uint lId = muiNextNetworkPlayerId++;
                                lRemoteGamePlayer = new NetworkGamePlayer(lId, lMessage.SenderConnection, "", false);
                                NetworkPlayers[lId] = lRemoteGamePlayer;
                                lMessage.SenderConnection.Tag = lRemoteGamePlayer;
                                ScriptAPI.NotifyNetworkServerPlayerJoined(lRemoteGamePlayer);
                                break;

                            case NetConnectionStatus.Disconnected:
                                // The check covers a connection that disconnects before it ever
                                // reached Connected, which has no player in its Tag.
                                if (lRemoteGamePlayer != null)
                                {
                                    string lMessageString = lMessage.ReadString();
                                    NetworkPlayers.Remove(lRemoteGamePlayer.PlayerId);
                                    ScriptAPI.NotifyNetworkServerPlayerLeft(lRemoteGamePlayer, lMessageString);
                                }
                                break;
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        RuntimeMessageType lDataType = (RuntimeMessageType)lMessage.ReadByte();
                        switch (lDataType)
                        {
                            case RuntimeMessageType.RemoteMessage:
                                HandleRemoteMessage(lMessage, lRemoteGamePlayer.PlayerId, true);
                                break;
                        }
                        break;
                    case NetIncomingMessageType.ConnectionLatencyUpdated:
                        if (lRemoteGamePlayer != null)
                        {
                            float lfLatency = lMessage.ReadFloat();
                            ScriptAPI.NotifyNetworkServerPlayerLatencyUpdated(lRemoteGamePlayer, lfLatency);
                        }
						break;
                }
                // A script callback above may have shut the server down. The while condition then
                // ends the loop, and this check skips recycling into a peer that is gone.
                if (Server != null)
                {
                    Server.Recycle(lMessage);
                }
            }
            // The client is copied to a local so that a disconnect, which resets Client, also ends
            // this loop and skips recycling into the shut-down client.
            NetClient lClient = Client;
            while (lClient != null && (lMessage = lClient.ReadMessage()) != null)
            {
                // handle incoming lClient messages
                switch (lMessage.MessageType)
                {
                    case NetIncomingMessageType.StatusChanged:
                        NetConnectionStatus lStatusChanged = (NetConnectionStatus)lMessage.ReadByte();
                        switch (lStatusChanged)
                        {
                            case NetConnectionStatus.Connected:
                                // *connected* to a server or other peer
                                ScriptAPI.NotifyNetworkConnected();
                                break;
                            case NetConnectionStatus.Disconnected:
                                string lMessageString = lMessage.ReadString();
                                // The client is shut down before scripts hear of the disconnect,
                                // so a Client assigned during NotifyNetworkDisconnected survives.
                                // It is read from the next frame on, because lClient is now null.
                                ResetClient();
                                lClient = null;
                                ScriptAPI.NotifyNetworkDisconnected(lMessageString);
                                break;
                        }
                        break;
                    case NetIncomingMessageType.Data:
                        RuntimeMessageType lDataType = (RuntimeMessageType)lMessage.ReadByte();
                        switch (lDataType)
                        {
                            case RuntimeMessageType.RemoteMessage:
                                // Messages from the server carry player id 0 and are flagged as
                                // not sent to the server.
                                HandleRemoteMessage(lMessage, 0, false);
                                break;
                        }
                        break;
                    case NetIncomingMessageType.ConnectionLatencyUpdated:
                        float lfLatency = lMessage.ReadFloat();
                        ScriptAPI.NotifyNetworkLatencyUpdated(lfLatency);
                        break;
                }
                if (lClient != null)
                {
                    lClient.Recycle(lMessage);
                }
            }
        }

        /// <summary>
        /// Payload after the type byte: a uint32 sync id, a string message name, then a Lua table.
        /// All three are read even when the sync id is unknown, and such a message is then dropped.
        /// </summary>
        private void HandleRemoteMessage(NetIncomingMessage _msg, uint _uiPlayerId, bool _bSentToServer)
        {
            uint uiSyncId = _msg.ReadUInt32();
            string sMessage = _msg.ReadString();
            LuaTable lUserData = ScriptAPI.ReadLuaTable(_msg, true);

            Components.NetworkSync lNetworkSync;
            if (maNetworkSyncs.TryGetValue(uiSyncId, out lNetworkSync))
            {
                ScriptAPI.GameObjectRemoteSendMessage(lNetworkSync.GameObject, sMessage, lUserData, _uiPlayerId, _bSentToServer);
            }
        }

       /// <summary>
       /// A second registration with the same id replaces the earlier component in the lookup.
       /// </summary>
       internal void RegisterNetworkSync(Components.NetworkSync _networkSync, uint _uiSyncId)
        {
            _networkSync.SyncId = _uiSyncId;
            maNetworkSyncs[_uiSyncId] = _networkSync;
        }

        internal void UnregisterNetworkSync(uint _uiSyncId)
        {
            maNetworkSyncs.Remove(_uiSyncId);
        }

        /// <summary>
        /// Shuts the client down with an empty reason and clears the reference so DoNetworking
        /// stops reading from it.
        /// </summary>
        internal void ResetClient()
        {
            if (Client != null)
            {
                Client.Shutdown("");
                Client = null;
            }
        }

        /// <summary>
        /// Only when a server exists is the player table cleared and the id counter reset. With no
        /// server, both are left as they are.
        /// </summary>
        internal void ResetServer()
        {
            if (Server != null)
            {
                Server.Shutdown("");
                Server = null;
                NetworkPlayers.Clear();
                muiNextNetworkPlayerId = 0;
            }
        }
        #endregion
    }
}
