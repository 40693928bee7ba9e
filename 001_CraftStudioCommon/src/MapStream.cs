/*
 * Picks which map chunks to send next and remembers which have already been sent. A caller fills
 * the queue with AddAllChunksToQueue or SetupChunkQueue, then calls GetChunkFromQueue while
 * IsChunkQueueEmpty is false. Both fill methods skip positions in mSentChunks. Each dequeue adds
 * its position to mSentChunks, so this class never queues a dequeued chunk again.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace CraftStudioCommon {
    public class MapStream {
        public MapStream(ProjectData.MapChunks _mapChunks) {
            MapChunks = _mapChunks;
            mSentChunks = new HashSet<IntVector3>();
            mChunkQueue = new Queue<IntVector3>();
        }

        /// <summary>
        /// Reads the live queue, so the value drops by one after each GetChunkFromQueue call.
        /// </summary>
        public uint ChunkQueueSize {
            get { return (uint)mChunkQueue.Count; }
        }

        public bool IsChunkQueueEmpty {
            get { return mChunkQueue.Count == 0; }
        }

        protected ProjectData.MapChunks MapChunks {
            get; private set;
        }

        /// <summary>
        /// Queues every key in MapChunks that has not been sent yet, in the order the keys are
        /// enumerated, and returns true if any were queued.
        /// </summary>
        public bool AddAllChunksToQueue() {
            mChunkQueue.Clear();
            foreach (var chunk in MapChunks.Keys) {
                if (!mSentChunks.Contains(chunk)) {
                    mChunkQueue.Enqueue(chunk);
                }
            }
            return mChunkQueue.Count > 0;
        }

        /// <summary>
        /// Queues every unsent chunk position in the box centred on _cubeCenterChunk, nearest
        /// first. The box reaches _cubeChunkDistance chunks out on each axis. For example, a
        /// distance of (1,1,1) gives a 3x3x3 box of 27 positions, starting at center minus (1,1,1).
        /// </summary>
        public bool SetupChunkQueue(IntVector3 _cubeCenterChunk, IntVector3 _cubeChunkDistance) {
            mChunkQueue.Clear();
            List<IntVector3> vecQueue = new List<IntVector3>();

            // set up the base variables to target the first chunk
            var vecFirstChunk = _cubeCenterChunk - _cubeChunkDistance;

            int nSizeX = 1 + _cubeChunkDistance.X * 2;
            int nSizeY = 1 + _cubeChunkDistance.Y * 2;
            int nSizeZ = 1 + _cubeChunkDistance.Z * 2;

            for (int z = 0; z < nSizeZ; z++) {
                for (int y = 0; y < nSizeY; y++) {
                    for (int x = 0; x < nSizeX; x++) {
                        var vecThisChunk = vecFirstChunk + new IntVector3(x, y, z);
                        if (!mSentChunks.Contains(vecThisChunk)) {
                            vecQueue.Add(vecThisChunk);
                        }
                    }
                }
            }

            // Sorts on squared distance, so no square root is needed. List.Sort is not stable, so
            // chunks at equal distance, such as the six face neighbours, have no fixed order among
            // themselves.
            vecQueue.Sort((_a, _b) => {
                Vector3 vecA = (_a - _cubeCenterChunk).ToVector3();
                Vector3 vecB = (_b - _cubeCenterChunk).ToVector3();
                float nDistA = vecA.X * vecA.X + vecA.Y * vecA.Y + vecA.Z * vecA.Z;
                float nDistB = vecB.X * vecB.X + vecB.Y * vecB.Y + vecB.Z * vecB.Z;
                return nDistA.CompareTo(nDistB);
            });

            // An empty list leaves the queue that was cleared above, so the method returns false.
            if (vecQueue.Count > 0) {
                mChunkQueue = new Queue<IntVector3>(vecQueue);
            }

            return mChunkQueue.Count > 0;
        }

        /// <summary>
        /// Dequeue throws on an empty queue, so check IsChunkQueueEmpty first. The position is
        /// marked sent even when MapChunks has no entry for it; in that case _chunk receives the
        /// default value.
        /// </summary>
        public IntVector3 GetChunkFromQueue(out ProjectData.MapChunk _chunk) {
            var chunkPosition = mChunkQueue.Dequeue();
            mSentChunks.Add(chunkPosition);
            MapChunks.TryGetValue(chunkPosition, out _chunk);
            return chunkPosition;
        }

        private Queue<IntVector3> mChunkQueue;
        protected HashSet<IntVector3> mSentChunks;
    }
}
