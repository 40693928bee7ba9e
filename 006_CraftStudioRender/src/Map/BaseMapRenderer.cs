using CraftStudio.Render.Camera;
using CraftStudio.Render.Primitives;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CraftStudio.Render.Map
{
    // A class used to render maps with one or more chunks
    public abstract class BaseMapRenderer : Renderable
    {
        // The TileSet that is rendered
        private TileSet mTileSet = null;
        public TileSet TileSet
        {
            get
            {
                return mTileSet;
            }
            set
            {
                mTileSet = value;
                // Changing the tile set invalidates every cached chunk's geometry, so all rendered
                // chunks are disposed and rebuilt on next render.
                ClearAllRenderedChunks();
            }
        }

        // A function used to find the chunk to be rendered around the camera.
        // Chunks around the center chunk will also be rendered (see ProximityCubeChunkDistance).
        // Note: if GetCameraCenterChunks is not null, the Camera property will be ignored.
        public Func<List<IntVector3>> GetCameraCenterChunks = null;

        // The chunks that have already been rendered
        protected Dictionary<IntVector3, RenderedMapChunk> maRenderedChunks = null;

        // The rendered chunks that need to be updated
        private HashSet<IntVector3> mDirtyRenderedChunks = null;

        // A box that is used to determine the block a ray intersects
        private Box mCollisionBox = null;

        // The number of chunks to be rendered around the camera
        public IntVector3 ProximityCubeChunkDistance = new IntVector3(4);

        // The offset of the center of the current chunk (for chunk location = 0 for now)
        protected Vector3 HalfChunkOffset
        {
            get
            {
                // TileSize is scaled by 0.0625 (one sixteenth) to get world units per block; a
                // TileSize of 16 gives one unit per block, so the map is shifted back by half a
                // chunk.
                return -MapChunk.ChunkSizeVector * 0.5f * TileSet.TileSize * 0.0625f;
            }
        }

        // The amount of chunks currently being rendered
        public int ProximityCubeChunkCount
        {
            get
            {
                // Each axis covers the center chunk plus Distance chunks on both sides; the
                // default distance of 4 gives 9 * 9 * 9 = 729 chunks.
                return (1 + ProximityCubeChunkDistance.X * 2) * (1 + ProximityCubeChunkDistance.Y * 2) * (1 + ProximityCubeChunkDistance.Z * 2);
            }
        }

        // Constructs a BaseMapRenderer
        public BaseMapRenderer(Renderer _renderer)
            : base(_renderer)
        {
            maRenderedChunks = new Dictionary<IntVector3, RenderedMapChunk>();
            mDirtyRenderedChunks = new HashSet<IntVector3>();
            mCollisionBox = new Box(Vector3.One);

            GetCameraCenterChunks = GetDefaultCameraCenterChunks;
        }

        // Removes a RenderedMapChunk that's been rendered so that it can be recreated to be rendered once again
        public void ClearRenderedChunk(IntVector3 _vChunkLocation)
        {
            RenderedMapChunk curRenderedMapChunk;
            if (maRenderedChunks.TryGetValue(_vChunkLocation, out curRenderedMapChunk))
            {
                curRenderedMapChunk.Dispose();
                maRenderedChunks.Remove(_vChunkLocation);
            }
            // The dirty mark is dropped too, so a chunk that comes back into range is built fresh
            // only once.
            mDirtyRenderedChunks.Remove(_vChunkLocation);
        }

        // Clears all rendered chunks
        public void ClearAllRenderedChunks()
        {
            foreach (RenderedMapChunk curRenderedMapChunk in maRenderedChunks.Values)
                curRenderedMapChunk.Dispose();
            maRenderedChunks.Clear();
            mDirtyRenderedChunks.Clear();
        }

        // Marks a chunk as dirty so that it can be cleared and re-created on next render to reflect the chunk modifications
        public void MarkChunkDirty(IntVector3 _vChunkLocation)
        {
            mDirtyRenderedChunks.Add(_vChunkLocation);
        }

        // Marks all rendered chunks as dirty (see method MarkChunkDirty)
        public void MarkAllChunksDirty()
        {
            // Only chunks that already have a rendered copy are marked; others get built anyway
            // when they first come into range.
            foreach (IntVector3 vChunkLocation in maRenderedChunks.Keys)
                mDirtyRenderedChunks.Add(vChunkLocation);
        }

        // Renders the chunks around a camera position and rotation
        protected void RenderChunks(Dictionary<IntVector3, MapChunk> _aChunks, Vector2 _vTileSetSize)
        {
            // Evaluated once per render call so every chunk is tested against the same set of
            // camera centers.
            List<IntVector3> lCameraCenterChunks = GetCameraCenterChunks();

            foreach (KeyValuePair<IntVector3, MapChunk> kvPair in _aChunks)
            {
                var vChunkLocation = kvPair.Key;
                var chunk = kvPair.Value;

                if (!ShouldRenderChunk(vChunkLocation, lCameraCenterChunks))
                {
                    // Chunks out of range of every camera free their geometry, so memory stays
                    // bounded by the proximity cubes.
                    ClearRenderedChunk(vChunkLocation);
                    continue;
                }

                // Create a rendered chunk if one doesn't already exist
                RenderedMapChunk curRenderedMapChunk = GetOrCreateRenderedMapChunk(vChunkLocation, chunk, _vTileSetSize);

                // Draw it
                curRenderedMapChunk.Draw();
            }
        }

        // Determines whether a chunk needs to be rendered based on its distance to the center chunk (the chunk the current camera is in)
        protected bool ShouldRenderChunk(IntVector3 _vChunkLocation, List<IntVector3> _lCameraCenterChunks)
        {
            // A chunk is kept if it lies inside the proximity cube of at least one camera; an
            // empty list renders nothing.
            return _lCameraCenterChunks.Any(delegate(IntVector3 _vCameraCenterChunk)
            {
                var vDist = _vChunkLocation - _vCameraCenterChunk;
                if (Math.Abs(vDist.X) <= ProximityCubeChunkDistance.X &&
                    Math.Abs(vDist.Y) <= ProximityCubeChunkDistance.Y &&
                    Math.Abs(vDist.Z) <= ProximityCubeChunkDistance.Z)
                {
                    return true;
                }
                return false;
            });
        }

        // Determines a chunk's world matrix (0,0,0 is always at the center of its first chunk [_vLocation=0,0,0])
        protected Matrix GetChunkLocationMatrix(IntVector3 _vChunkLocation)
        {
            return Matrix.CreateTranslation(_vChunkLocation.ToVector3() * MapChunk.ChunkSizeVector * TileSet.TileSize * 0.0625f);
        }

        // Gets the rendered chunk based on its location. If the rendered chunk does not exist or is dirty, it creates it.
        private RenderedMapChunk GetOrCreateRenderedMapChunk(IntVector3 _vChunkLocation, MapChunk _chunk, Vector2 _vTileSetSize)
        {
            RenderedMapChunk curRenderedMapChunk = null;
            bool bRebuildMapChunk = false;
            if (!maRenderedChunks.TryGetValue(_vChunkLocation, out curRenderedMapChunk))
            {
                // The new rendered chunk is stored before its geometry exists, so it is drawn
                // while still being built in the background.
                bRebuildMapChunk = true;
                curRenderedMapChunk = new RenderedMapChunk();
                maRenderedChunks[_vChunkLocation] = curRenderedMapChunk;
            }

            if (mDirtyRenderedChunks.Contains(_vChunkLocation))
            {
                // The dirty mark is removed before queuing the rebuild, so an edit marked after
                // this point triggers another rebuild.
                mDirtyRenderedChunks.Remove(_vChunkLocation);
                bRebuildMapChunk = true;
            }

            if (bRebuildMapChunk)
            {
                // The matrix is computed on the calling thread; the work item reads TileSet when
                // it runs, so a tile set swap in between is picked up by the worker.
                var chunkMatrix = GetChunkLocationMatrix(_vChunkLocation);

                // Geometry is built on a pool thread so rendering is not blocked; the chunk is
                // returned and drawn before the build has finished.
                ThreadPool.QueueUserWorkItem(delegate(object _data)
                {
                    // Just in case the RenderedMapChunk gets disposed by the main thread, prevent a crash
                    try
                    {
                        curRenderedMapChunk.CreateGeometry(Renderer.Game.GraphicsDevice, chunkMatrix, _chunk, TileSet.BlockTypes, TileSet.TileSize, _vTileSetSize);
                    }
                    catch { }
                });
            }

            return curRenderedMapChunk;
        }

        // Check if a ray intersects a map
        public bool RayIntersects(Ray _ray, Dictionary<IntVector3, MapChunk> _aChunks, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fClosestIntersection, out Vector3 _vNormal)
        {
            _vHitBlockPosition = new IntVector3(0, 0, 0);
            _vAdjacentBlockPosition = new IntVector3(0, 0, 0);
            _fClosestIntersection = float.MaxValue;
            _vNormal = Vector3.Zero;

            if (TileSet == null)
                return false;

            // Converts from world units to block units, then shifts by half a chunk because chunk
            // 0 is centered on the origin.
            Vector3 vPosition = _ray.Position / TileSet.TileSize / 0.0625f + MapChunk.ChunkSizeVector * 0.5f;
            // Rounding before flooring puts a position within half a block below a chunk border
            // into the next chunk, matching GetProximityCubeCenterChunk.
            IntVector3 vChunkLocation = new IntVector3((int)Math.Floor(Math.Round(vPosition.X, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkWidth), (int)Math.Floor(Math.Round(vPosition.Y, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkHeight), (int)Math.Floor(Math.Round(vPosition.Z, 0, MidpointRounding.AwayFromZero) / MapChunk.ChunkDepth));
            // The extra half block moves the ray to block-corner space, where block (x, y, z)
            // spans x to x + 1.
            vPosition += new Vector3(0.5f);
            Ray startRay = new Ray(vPosition, _ray.Direction);

            //
            // Chunk-to-chunk algorithm
            //

            // Check if the ray intersects the start chunk
            if (RayIntersectsChunk(startRay, _aChunks, vChunkLocation, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fClosestIntersection, out _vNormal))
            {
                _vHitBlockPosition += vChunkLocation * MapChunk.ChunkSize;
                _vAdjacentBlockPosition += vChunkLocation * MapChunk.ChunkSize;
                // Intersection distances are in block units and are scaled back to world units for
                // the caller.
                _fClosestIntersection *= TileSet.TileSize * 0.0625f;
                return true;
            }

            // For each direction, find how long it takes to get to the next closest limit
            for (int i = 0; i < 3; ++i)
            {
                float fTimeToX = float.MaxValue;
                if (_ray.Direction.X != 0)
                    fTimeToX = (vPosition.X - (int)Math.Floor(vPosition.X / MapChunk.ChunkWidth + (_ray.Direction.X > 0 ? 1 : 0)) * MapChunk.ChunkWidth) / _ray.Direction.X;
                if (fTimeToX == 0)
                    fTimeToX = MapChunk.ChunkWidth / _ray.Direction.X;

                float fTimeToY = float.MaxValue;
                if (_ray.Direction.Y != 0)
                    fTimeToY = (vPosition.Y - (int)Math.Floor(vPosition.Y / MapChunk.ChunkHeight + (_ray.Direction.Y > 0 ? 1 : 0)) * MapChunk.ChunkHeight) / _ray.Direction.Y;
                if (fTimeToY == 0)
                    fTimeToY = MapChunk.ChunkHeight / _ray.Direction.Y;

                float fTimeToZ = float.MaxValue;
                if (_ray.Direction.Z != 0)
                    fTimeToZ = (vPosition.Z - (int)Math.Floor(vPosition.Z / MapChunk.ChunkDepth + (_ray.Direction.Z > 0 ? 1 : 0)) * MapChunk.ChunkDepth) / _ray.Direction.Z;
                if (fTimeToZ == 0)
                    fTimeToZ = MapChunk.ChunkDepth / _ray.Direction.Z;

                // Signs depend on direction; only magnitudes are compared to pick the nearest
                // border.
                fTimeToX = Math.Abs(fTimeToX);
                fTimeToY = Math.Abs(fTimeToY);
                fTimeToZ = Math.Abs(fTimeToZ);

                // Move in the direction of the closest limit
                if (fTimeToX < fTimeToY)
                {
                    if (fTimeToX < fTimeToZ)
                    {
                        vPosition += _ray.Direction * fTimeToX;
                        vChunkLocation.X += _ray.Direction.X > 0 ? 1 : -1;
                    }
                    else
                    {
                        vPosition += _ray.Direction * fTimeToZ;
                        vChunkLocation.Z += _ray.Direction.Z > 0 ? 1 : -1;
                    }
                }
                else
                {
                    if (fTimeToY < fTimeToZ)
                    {
                        vPosition += _ray.Direction * fTimeToY;
                        vChunkLocation.Y += _ray.Direction.Y > 0 ? 1 : -1;
                    }
                    else
                    {
                        vPosition += _ray.Direction * fTimeToZ;
                        vChunkLocation.Z += _ray.Direction.Z > 0 ? 1 : -1;
                    }
                }

                // Check if the ray intersects the next chunk
                Ray curRay = new Ray(vPosition, _ray.Direction);
                if (RayIntersectsChunk(curRay, _aChunks, vChunkLocation, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fClosestIntersection, out _vNormal))
                {
                    // The chunk-local distance is measured from the stepped position, so the
                    // distance already travelled from the start is added back.
                    _fClosestIntersection += (curRay.Position - startRay.Position).Length();
                    _fClosestIntersection *= TileSet.TileSize * 0.0625f;
                    _vHitBlockPosition += vChunkLocation * MapChunk.ChunkSize;
                    _vAdjacentBlockPosition += vChunkLocation * MapChunk.ChunkSize;
                    return true;
                }
            }
            return false;
        }

        // Check if a ray intersects a chunk in block space
        private bool RayIntersectsChunk(Ray _ray, Dictionary<IntVector3, MapChunk> _aChunks, IntVector3 _chunkLocation, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fClosestIntersection, out Vector3 _vNormal)
        {
            _vHitBlockPosition = new IntVector3(0, 0, 0);
            _vAdjacentBlockPosition = new IntVector3(0, 0, 0);
            _fClosestIntersection = float.MaxValue;
            _vNormal = Vector3.Zero;

            MapChunk curChunkData;
            if (!_aChunks.TryGetValue(_chunkLocation, out curChunkData))
                return false;

            // Puts the ray into the chunk's own block coordinates, where valid blocks run from 0
            // to size - 1 on each axis.
            Vector3 vInitialPosition = _ray.Position - (_chunkLocation * MapChunk.ChunkSize).ToVector3();
            Vector3 vPosition = vInitialPosition;
            IntVector3 vCurBlockPosition = new IntVector3((int)Math.Floor(vPosition.X), (int)Math.Floor(vPosition.Y), (int)Math.Floor(vPosition.Z));

            // On an exact block border a ray heading in the negative direction starts in the lower
            // block, not the one floor gives.
            if (vPosition.X % 1 == 0 && _ray.Direction.X < 0)
                vCurBlockPosition.X--;
            if (vPosition.Y % 1 == 0 && _ray.Direction.Y < 0)
                vCurBlockPosition.Y--;
            if (vPosition.Z % 1 == 0 && _ray.Direction.Z < 0)
                vCurBlockPosition.Z--;

            while (vCurBlockPosition.X >= 0 && vCurBlockPosition.X < MapChunk.ChunkWidth &&
                   vCurBlockPosition.Y >= 0 && vCurBlockPosition.Y < MapChunk.ChunkHeight &&
                   vCurBlockPosition.Z >= 0 && vCurBlockPosition.Z < MapChunk.ChunkDepth)
            {
                // Blocks are stored X fastest, then Y, then Z.
                int iIndex = vCurBlockPosition.Z * MapChunk.ChunkWidth * MapChunk.ChunkHeight + vCurBlockPosition.Y * MapChunk.ChunkWidth + vCurBlockPosition.X;
                byte byID = curChunkData.BlockIDs[iIndex];
                BlockOrientation blockOrientation = (BlockOrientation)curChunkData.BlockOrientations[iIndex];

                // Check if there's an actual block at this position
                if (byID != 255)
                {
                    // Create a ray starting at the ray's position, project back to the ray direction
                    Ray blockRay = new Ray(vInitialPosition - vCurBlockPosition.ToVector3() - new Vector3(0.5f), _ray.Direction);

                    // Create the block
                    Primitive curBlockPrimitive = BlockGeometryGenerator.CreateUnitBlock(TileSet.BlockTypes[byID], blockOrientation);

                    float fDistanceToBlock;
                    int iHitQuad;
                    Vector3 vPlaneNormal;

                    // First, check if the ray intersects the block's shape
                    // Then, check which side of the collision box the ray intersects
                    if (RayIntersectsPrimitive(ref blockRay, curBlockPrimitive, out fDistanceToBlock, out iHitQuad, out vPlaneNormal) && fDistanceToBlock < _fClosestIntersection)
                    {
                        float fDistanceToCollisionBox;
                        int iBoxTriangle;
                        Vector3 vBoxNormal;
                        if (RayIntersectsPrimitive(ref blockRay, mCollisionBox, out fDistanceToCollisionBox, out iBoxTriangle, out vBoxNormal))
                        {
                            _fClosestIntersection = fDistanceToBlock;
                            _vNormal = vPlaneNormal;
                            _vHitBlockPosition = vCurBlockPosition;
                            // The hit index is read as a quad pair index of the unit box: indices
                            // 0-1, 2-3, 4-5, 6-7, 8-9 and 10+ map to the -Z, +Z, +X, -Y, -X and +Y
                            // neighbours.
                            if (iBoxTriangle < 2)
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(0, 0, -1);
                            }
                            else if (iBoxTriangle < 4)
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(0, 0, 1);
                            }
                            else if (iBoxTriangle < 6)
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(1, 0, 0);
                            }
                            else if (iBoxTriangle < 8)
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(0, -1, 0);
                            }
                            else if (iBoxTriangle < 10)
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(-1, 0, 0);
                            }
                            else
                            {
                                _vAdjacentBlockPosition = vCurBlockPosition + new IntVector3(0, 1, 0);
                            }
                            return true;
                        }
                    }
                }
                // Move in the direction of the closest block border
                float fTimeToX = float.MaxValue;
                if (_ray.Direction.X != 0)
                    fTimeToX = (vPosition.X - (int)Math.Floor(vPosition.X + (_ray.Direction.X > 0 ? 1 : 0))) / _ray.Direction.X;
                if (fTimeToX == 0)
                    fTimeToX = 1 / _ray.Direction.X;

                float fTimeToY = float.MaxValue;
                if (_ray.Direction.Y != 0)
                    fTimeToY = (vPosition.Y - (int)Math.Floor(vPosition.Y + (_ray.Direction.Y > 0 ? 1 : 0))) / _ray.Direction.Y;
                if (fTimeToY == 0)
                    fTimeToY = 1 / _ray.Direction.Y;

                float fTimeToZ = float.MaxValue;
                if (_ray.Direction.Z != 0)
                    fTimeToZ = (vPosition.Z - (int)Math.Floor(vPosition.Z + (_ray.Direction.Z > 0 ? 1 : 0))) / _ray.Direction.Z;
                if (fTimeToZ == 0)
                    fTimeToZ = 1 / _ray.Direction.Z;

                fTimeToX = Math.Abs(fTimeToX);
                fTimeToY = Math.Abs(fTimeToY);
                fTimeToZ = Math.Abs(fTimeToZ);

                // Ties between X and Y, or either one and Z, go to the later axis.
                if (fTimeToX < fTimeToY)
                {
                    if (fTimeToX < fTimeToZ)
                    {
                        vPosition += _ray.Direction * fTimeToX;
                        vCurBlockPosition.X += (_ray.Direction.X > 0 ? 1 : -1);
                    }
                    else
                    {
                        vPosition += _ray.Direction * fTimeToZ;
                        vCurBlockPosition.Z += (_ray.Direction.Z > 0 ? 1 : -1);
                    }
                }
                else
                {
                    if (fTimeToY < fTimeToZ)
                    {
                        vPosition += _ray.Direction * fTimeToY;
                        vCurBlockPosition.Y += (_ray.Direction.Y > 0 ? 1 : -1);
                    }
                    else
                    {
                        vPosition += _ray.Direction * fTimeToZ;
                        vCurBlockPosition.Z += (_ray.Direction.Z > 0 ? 1 : -1);
                    }
                }
            }
            return false;
        }

        // Determines the center chunk of the proximity cube
        public IntVector3 GetProximityCubeCenterChunk(Vector3 _vOffset)
        {
            // Same block-space conversion and rounding as RayIntersects, so the center chunk
            // matches the chunk a ray from the camera starts in.
            Vector3 vChunkLocation = _vOffset / TileSet.TileSize / 0.0625f + MapChunk.ChunkSizeVector * 0.5f;
            vChunkLocation = new Vector3((int)Math.Round(vChunkLocation.X, 0, MidpointRounding.AwayFromZero), (int)Math.Round(vChunkLocation.Y, 0, MidpointRounding.AwayFromZero), (int)Math.Round(vChunkLocation.Z, 0, MidpointRounding.AwayFromZero));

            Vector3 vCenterChunk = new Vector3((int)Math.Floor(vChunkLocation.X / MapChunk.ChunkWidth), (int)Math.Floor(vChunkLocation.Y / MapChunk.ChunkHeight), (int)Math.Floor(vChunkLocation.Z / MapChunk.ChunkDepth));
            return new IntVector3((int)vCenterChunk.X, (int)vCenterChunk.Y, (int)vCenterChunk.Z);
        }

        // Returns a new list holding a proximity cube center chunk for each camera in the renderer
        public List<IntVector3> GetDefaultCameraCenterChunks()
        {
            // A new list is built on each call, so callers can keep or change it.
            var lChunks = new List<IntVector3>();

            foreach (Camera.Camera curCamera in Renderer.Cameras)
                lChunks.Add(GetProximityCubeCenterChunk(curCamera.Position));

            return lChunks;
        }
    }
}
