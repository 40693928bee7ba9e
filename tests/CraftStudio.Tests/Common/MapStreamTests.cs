/*
 * Checks that MapStream hands out chunk positions around a center, nearest first, and never queues
 * a position twice. The map gets seven chunks along X, from -3 to 3. Positions inside the box that
 * have no chunk are still queued and come out with a null chunk.
 */
using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Xunit;

namespace CraftStudio.Tests.Common
{
	public class MapStreamTests
	{
		[Fact]
		public void QueuesNearestChunksFirstAndNeverTwice()
		{
			Map map = new Map(1, false);
			for (int x = -3; x <= 3; x++)
				map.Chunks[new IntVector3(x, 0, 0)] = new MapChunk(true);
			MapStream stream = new MapStream(map.Chunks);
			IntVector3 center = new IntVector3(1, 0, 0);

			Assert.True(stream.SetupChunkQueue(center, new IntVector3(2, 1, 1)));
			// Half-extents 2,1,1 give 5 by 3 by 3 positions: two on each side plus the center
			// along X, and one on each side plus the center along Y and Z.
			Assert.Equal(5u * 3 * 3, stream.ChunkQueueSize);
			List<IntVector3> sent = new List<IntVector3>();
			int iLastDistance = 0;
			while (!stream.IsChunkQueueEmpty)
			{
				IntVector3 position = stream.GetChunkFromQueue(out MapChunk chunk);
				IntVector3 offset = position - center;
				int iDistance = offset.X * offset.X + offset.Y * offset.Y + offset.Z * offset.Z;
				// Squared distance from the center must never decrease, so the center, at distance
				// 0, comes first.
				Assert.True(iDistance >= iLastDistance);
				iLastDistance = iDistance;
				Assert.DoesNotContain(position, sent);
				sent.Add(position);
				Assert.Equal(map.Chunks.ContainsKey(position), chunk != null);
			}
			Assert.Equal(center, sent[0]);

			// Positions already sent are never queued again.
			Assert.True(stream.SetupChunkQueue(new IntVector3(3, 0, 0), new IntVector3(1, 0, 0)));
			// Around 3,0,0 with radius 1, only 4,0,0 is new, because x from -1 to 3 was already
			// sent.
			Assert.Equal(new IntVector3(4, 0, 0), stream.GetChunkFromQueue(out MapChunk _));
			// Every position in the first box has been sent, so nothing is queued and false is
			// returned.
			Assert.False(stream.SetupChunkQueue(center, new IntVector3(2, 1, 1)));
			Assert.True(stream.AddAllChunksToQueue());
			// Only the chunks at -3 and -2 remain unsent, because the first box began at x = -1.
			Assert.Equal(2u, stream.ChunkQueueSize);
			stream.GetChunkFromQueue(out MapChunk _);
			stream.GetChunkFromQueue(out MapChunk _);
			Assert.False(stream.AddAllChunksToQueue());
		}
	}
}
