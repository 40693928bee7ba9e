/*
 * Game-object component that wraps a Bullet rigid body and keeps it in step with the object's
 * transform. The constructor copies mass, freeze flags and body type from the project data, then
 * builds a box, sphere, capsule or map collider. Every setup path ends in SetupBody, which creates
 * the physics world on first use, drops any previous body through Reset and adds a fresh body to
 * the world. A map collider is a compound shape with one triangle-mesh child per non-empty chunk;
 * MarkMapChunkDirty queues chunk locations that the next Update rebuilds. Update also copies a
 * dynamic body's transform onto the game object, while WarpToGameObjectTransform pushes the other
 * way.
 */
using BulletSharp;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using PhysicsComponent = CraftStudioCommon.ProjectData.Components.Physics;
using CraftStudioCommon.ProjectData.Components;

namespace CraftStudioRuntime.InGame.Components
{
    class Physics : Component
    {
        #region Backing fields
        /// <summary>
        /// Static and kinematic bodies are built with mass 0; only Dynamic uses mfMass and the
        /// freeze factors.
        /// </summary>
        private PhysicsComponent.RigidBodyType mBodyType;
        private float mfMass;
        private Map mMap;
        private TileSet mTileSet;
        /// <summary>
        /// The map fields are set together by SetupAsMap and cleared together by Reset; a non-null
        /// mMap marks the component as a map collider.
        /// </summary>
        private CompoundShape mMapShape;
        /// <summary>
        /// Maps each chunk location to the mesh child currently in mMapShape, so a rebuild can
        /// remove the old child first.
        /// </summary>
        private Dictionary<IntVector3, CollisionShape> mMapChunkShapes;
        /// <summary>
        /// Chunk locations queued by MarkMapChunkDirty; a set, so repeated edits to one chunk
        /// rebuild it only once.
        /// </summary>
        private HashSet<IntVector3> mDirtyMapChunks;

        public RigidBody Body { get; private set; }

        /// <summary>
        /// Indexed 0 = X, 1 = Y, 2 = Z; true zeroes that axis in the body's linear or angular
        /// factor.
        /// </summary>
        private bool[] mabFreezePosition = new bool[3];
        private bool[] mabFreezeRotation = new bool[3];
        #endregion

        public Physics(GameObject _obj, PhysicsComponent _component)
            : base(_obj)
        {
            GameObject.LuaSelf["physics"] = LuaSelf;

            mfMass = _component.Mass;
            mabFreezePosition[0] = _component.FreezePosition[0];
            mabFreezePosition[1] = _component.FreezePosition[1];
            mabFreezePosition[2] = _component.FreezePosition[2];
            mabFreezeRotation[0] = _component.FreezeRotation[0];
            mabFreezeRotation[1] = _component.FreezeRotation[1];
            mabFreezeRotation[2] = _component.FreezeRotation[2];
            mBodyType = _component.BodyType;

            // Loading complete; now setup the rigid body

            switch (_component.ColliderType)
            {
                case PhysicsComponent.PhysicsColliderType.Box:
                    SetupAsBox(_component.BoxSize);
                    break;
                case PhysicsComponent.PhysicsColliderType.Sphere:
                    SetupAsSphere(_component.SphereRadius);
                    break;
                case PhysicsComponent.PhysicsColliderType.Capsule:
                    SetupAsCapsule(_component.CapsuleRadius, _component.CapsuleHeight);
                    break;
                case PhysicsComponent.PhysicsColliderType.Map:
                    // A missing map asset aborts construction with a runtime exception.
                    if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(_component.MapId, out Map map))
                    {
                        throw new CraftStudioRuntimeException(string.Format("No such map in game package: {0}", _component.MapId));
                    }

                    // ushort.MaxValue (65535) in the component's tile set id means fall back to
                    // the map's own TileSetId.
                    ushort nTileSetId = (_component.TileSetId != ushort.MaxValue) ? _component.TileSetId : map.TileSetId;
                    if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(nTileSetId, out TileSet tileSet))
                    {
                        throw new CraftStudioRuntimeException(string.Format("No such tile set in game package: {0}", nTileSetId));
                    }

                    SetupAsMap(map, tileSet);
                    break;
            }
        }

        #region Setup

        /// <summary>
        /// Changing the type rebuilds the body around the current shape, since mass, inertia and
        /// flags are fixed at creation. A map collider is set up again from its map, so that it
        /// stays registered for the map's edits.
        /// </summary>
        public void SetBodyType(PhysicsComponent.RigidBodyType _bodyType)
        {
            if (_bodyType == mBodyType)
                return;

            mBodyType = _bodyType;
            if (mMap != null)
            {
                // The arguments are read before SetupBody's Reset nulls mMap and mTileSet, so the
                // map and tile set pass through intact.
                SetupAsMap(mMap, mTileSet);
            }
            else if (Body != null)
            {
                // The shape is taken before SetupBody's Reset drops the old body, then reused for
                // the new one.
                CollisionShape shape = Body.CollisionShape;
                SetupBody(shape);
            }
        }

        public void SetFreezePosition(bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            mabFreezePosition[0] = _bFreezeX;
            mabFreezePosition[1] = _bFreezeY;
            mabFreezePosition[2] = _bFreezeZ;

            // Non-dynamic bodies only record the flags; SetupBody applies them if the body later
            // becomes dynamic.
            if (Body != null && mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                // Example: freezing only Y gives factor (1, 0, 1), so the body still moves along X
                // and Z but not Y.
                Body.LinearFactor = (BulletSharp.Vector3)new Vector3(mabFreezePosition[0] ? 0.0f : 1.0f, mabFreezePosition[1] ? 0.0f : 1.0f, mabFreezePosition[2] ? 0.0f : 1.0f);
            }
        }

        public void SetFreezeRotation(bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            mabFreezeRotation[0] = _bFreezeX;
            mabFreezeRotation[1] = _bFreezeY;
            mabFreezeRotation[2] = _bFreezeZ;

            if (Body != null && mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                Body.AngularFactor = (BulletSharp.Vector3)new Vector3(mabFreezeRotation[0] ? 0.0f : 1.0f, mabFreezeRotation[1] ? 0.0f : 1.0f, mabFreezeRotation[2] ? 0.0f : 1.0f);
            }
        }

        private void SetupBody(CollisionShape _shape)
        {
            // Creates the shared world lazily when the first body is set up.
            if (GameObject.GameInstance.PhysicsWorld == null)
                GameObject.GameInstance.CreatePhysicsWorld();

            // Reset removes the previous body from the world and clears all map state, so a caller
            // that keeps map state must set it after this call.
            Reset();

            // Calculate inertia
            BulletSharp.Vector3 vInertia = BulletSharp.Vector3.Zero;
            // Mass 0 with zero inertia is how Bullet represents a body that is not dynamic.
            float fMass = 0.0f;
            if (mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                fMass = mfMass;
                _shape.CalculateLocalInertia(mfMass, ref vInertia);
            }

            // Create the rigid body
            Matrix mtxBody = Matrix.CreateFromQuaternion(GameObject.Transform.GetGlobalOrientation()) * Matrix.CreateTranslation(GameObject.Transform.GetGlobalPosition());
            // The start transform uses only global orientation and position; object scale is not
            // carried into physics.
            DefaultMotionState motionState = new DefaultMotionState((BulletSharp.Matrix)mtxBody);
            RigidBodyConstructionInfo bodyBuildInfo = new RigidBodyConstructionInfo(fMass, motionState, _shape, vInertia);

            Body = new RigidBody(bodyBuildInfo);

            // Adjust rigid body

            if (mBodyType == PhysicsComponent.RigidBodyType.Kinematic)
            {
                // Kinematic bodies are flagged and kept from deactivating, so the world keeps
                // reading their motion state as they are moved.
                Body.CollisionFlags |= BulletSharp.CollisionFlags.KinematicObject;
                Body.ActivationState = ActivationState.DisableDeactivation;
            }
            else if (mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                Body.LinearFactor = (BulletSharp.Vector3)new Vector3(mabFreezePosition[0] ? 0.0f : 1.0f, mabFreezePosition[1] ? 0.0f : 1.0f, mabFreezePosition[2] ? 0.0f : 1.0f);
                Body.AngularFactor = (BulletSharp.Vector3)new Vector3(mabFreezeRotation[0] ? 0.0f : 1.0f, mabFreezeRotation[1] ? 0.0f : 1.0f, mabFreezeRotation[2] ? 0.0f : 1.0f);
            }

            GameObject.GameInstance.PhysicsWorld.AddRigidBody(Body);
        }

        public void SetMass(float _fMass)
        {
            if (_fMass == mfMass)
                return;

            mfMass = _fMass;

            // Only a dynamic body takes the mass. Otherwise it is stored and applied by SetupBody
            // when the body becomes dynamic, as static and kinematic bodies keep mass 0.
            if (Body != null && mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                BulletSharp.Vector3 inertia = BulletSharp.Vector3.Zero;
                // Inertia is recomputed from the current shape because it depends on the mass.
                Body.CollisionShape.CalculateLocalInertia(mfMass, ref inertia);
                Body.SetMassProps(mfMass, inertia);
            }
        }

        public float GetMass()
        {
            return mfMass;
        }

        #endregion

        public void SetupAsBox(Vector3 _vSize)
        {
            // Bullet's box takes half extents, so a size of (2, 4, 2) becomes half extents (1, 2,
            // 1).
            SetupBody(new BoxShape((BulletSharp.Vector3)(_vSize / 2)));
        }

        public void SetupAsSphere(float _fRadius)
        {
            SetupBody(new SphereShape(_fRadius));
        }

        public void SetupAsCapsule(float _fRadius, float _fHeight)
        {
            SetupBody(new CapsuleShape(_fRadius, _fHeight));
        }

        /// <summary>
        /// The body is created before the map fields are stored, because SetupBody's Reset clears
        /// them.
        /// </summary>
        public void SetupAsMap(Map _map, TileSet _tileSet)
        {
            CollisionShape shape = BuildMapShape(_map, _tileSet, out Dictionary<IntVector3, CollisionShape> chunkShapes);
            SetupBody(shape);
            mMap = _map;
            // Records this component as a user of the map; Reset clears that record.
            GameObject.GameInstance.MarkAssetUsedByComponent(mMap.Id, this);

            mTileSet = _tileSet;
            // BuildMapShape returns a CompoundShape in every case, so this cast does not yield
            // null.
            mMapShape = shape as CompoundShape;
            mMapChunkShapes = chunkShapes;
            mDirtyMapChunks = new HashSet<IntVector3>();
        }

        private CollisionShape BuildMapShape(Map _map, TileSet _tileSet, out Dictionary<IntVector3, CollisionShape> _chunkShapes)
        {
            _chunkShapes = new Dictionary<IntVector3, CollisionShape>();

            List<float> listVertices = new List<float>();
            List<int> listIndices = new List<int>();

            CompoundShape compoundShape = new CompoundShape();
            // Recentres each chunk's geometry by half a chunk; tile size is scaled by 0.0625
            // (1/16) here and in the per-chunk translation, so the two agree.
            Matrix mtxTranslation = Matrix.CreateTranslation(-MapChunk.ChunkSizeVector * 0.5f * _tileSet.TileSize * 0.0625f);

            foreach (var kvp in _map.Chunks)
            {
                IntVector3 vChunkLocation = kvp.Key;

                CraftStudio.Render.Map.RenderedMapChunk renderedMapChunk = new CraftStudio.Render.Map.RenderedMapChunk();
                // CreateGeometry replaces both lists on each call, so each chunk's mesh holds only
                // that chunk's geometry.
                renderedMapChunk.CreateGeometry(mtxTranslation, kvp.Value, _tileSet.BlockTypes, _tileSet.TileSize, ref listVertices, ref listIndices);
                // A chunk that yields no geometry gets no child shape and no entry in the chunk
                // dictionary.
                if (listVertices.Count > 0)
                {
                    TriangleIndexVertexArray array = new TriangleIndexVertexArray(listIndices.ToArray(), listVertices.ToArray());
                    BvhTriangleMeshShape chunkShape = new BvhTriangleMeshShape(array, true, true);
                    _chunkShapes[vChunkLocation] = chunkShape;

                    // Example: chunk location (1, 0, 2) is placed at that location times the chunk
                    // size vector times tile size times 0.0625, with the recentring already in its
                    // vertices.
                    Matrix mtxChunkTranslate = Matrix.CreateTranslation(vChunkLocation.ToVector3() * MapChunk.ChunkSizeVector * _tileSet.TileSize * 0.0625f);
                    compoundShape.AddChildShape((BulletSharp.Matrix)mtxChunkTranslate, chunkShape);
                }
            }

            return compoundShape;
        }

        /// <summary>
        /// Only queues the location; the collision shape changes on the next Update.
        /// </summary>
        public override void MarkMapChunkDirty(IntVector3 _chunkLocation)
        {
            mDirtyMapChunks.Add(_chunkLocation);
        }

        public void WarpToGameObjectTransform()
        {
            if (mBodyType == PhysicsComponent.RigidBodyType.Static)
                throw new Exception("Can't update transform for static physics body");

            // Rotation and translation only, built the same way as the start transform in
            // SetupBody.
            BulletSharp.Matrix mtxWarp = (BulletSharp.Matrix)(Matrix.CreateFromQuaternion(GameObject.Transform.GetGlobalOrientation()) * Matrix.CreateTranslation(GameObject.Transform.GetGlobalPosition()));
            Body.WorldTransform = mtxWarp;
            // A kinematic body takes its motion state's transform at each step.
            Body.MotionState.WorldTransform = mtxWarp;
        }

        public override void Update(float _fElapsedTime)
        {
            if (mBodyType == PhysicsComponent.RigidBodyType.Dynamic)
            {
                // The interpolated transform smooths between simulation steps; its decomposed
                // scale is discarded, and only position and orientation are written back.
                Matrix mtxBodyTransform = (Matrix)Body.InterpolationWorldTransform;
                mtxBodyTransform.Decompose(out Vector3 vScale, out Quaternion qRotation, out Vector3 vPosition);

                GameObject.Transform.SetGlobalPosition(vPosition);
                GameObject.Transform.SetGlobalOrientation(qRotation);
            }

            if (mDirtyMapChunks != null)
            {
                foreach (IntVector3 vDirtyChunk in mDirtyMapChunks)
                {
                    // The old child is removed only if one exists; a chunk that was empty before
                    // has none, so its new child is simply added.
                    if (mMapChunkShapes.TryGetValue(vDirtyChunk, out CollisionShape oldShape))
                    {
                        mMapShape.RemoveChildShape(oldShape);
                    }

                    List<float> listVertices = new List<float>();
                    List<int> listIndices = new List<int>();

                    // Same recentring offset as BuildMapShape, so rebuilt chunks line up with the
                    // untouched ones.
                    Matrix mtxTranslation = Matrix.CreateTranslation(-MapChunk.ChunkSizeVector * 0.5f * mTileSet.TileSize * 0.0625f);

                    var renderedMapChunk = new CraftStudio.Render.Map.RenderedMapChunk();
                    renderedMapChunk.CreateGeometry(mtxTranslation, mMap.Chunks[vDirtyChunk], mTileSet.BlockTypes, mTileSet.TileSize, ref listVertices, ref listIndices);
                    // An edit that leaves a chunk empty adds no new child for it.
                    if (listVertices.Count > 0)
                    {
                        TriangleIndexVertexArray array = new TriangleIndexVertexArray(listIndices.ToArray(), listVertices.ToArray());
                        BvhTriangleMeshShape chunkShape = new BvhTriangleMeshShape(array, true, true);
                        Matrix mtxChunkTranslate = Matrix.CreateTranslation(vDirtyChunk.ToVector3() * MapChunk.ChunkSizeVector * mTileSet.TileSize * 0.0625f);
                        mMapShape.AddChildShape((BulletSharp.Matrix)mtxChunkTranslate, chunkShape);
                        mMapChunkShapes[vDirtyChunk] = chunkShape;
                    }
                }

                // Cleared after the loop rather than inside it, because the set is being
                // enumerated.
                mDirtyMapChunks.Clear();
            }
        }

        public override void OnDestroy()
        {
            Reset();
            base.OnDestroy();
        }

        private void Reset()
        {
            // Map state is released first; the map and tile set fields are nulled together so no
            // partial map state remains.
            if (mMap != null)
            {
                GameObject.GameInstance.ClearAssetUsedByComponent(mMap.Id, this);

                mMap = null;
                mTileSet = null;
                mMapShape = null;
                mMapChunkShapes = null;
                mDirtyMapChunks = null;
            }

            if (Body != null)
            {
                // The world exists here because a body is only created in SetupBody after the
                // world has been ensured.
                GameObject.GameInstance.PhysicsWorld.RemoveRigidBody(Body);
                Body = null;
            }
        }
    }
}
