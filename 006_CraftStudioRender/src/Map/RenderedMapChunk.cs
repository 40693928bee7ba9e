/*
 * Turns a map chunk's block grid into renderable geometry. The first CreateGeometry visits every
 * cell in z, y, x order and asks BlockGeometryGenerator for the primitive of each cell whose ID is
 * not 255. It moves that primitive to the cell's position, applies _matrix, and packs the result
 * into paired vertex and index buffers that use 16-bit indices; Draw then issues one triangle-list
 * draw per pair. Draw, Dispose and the end of a build share the buffer lists and mbDisposed, and
 * each takes lock(this) to touch them. The second CreateGeometry produces the same positions as
 * flat float and int lists, with no GPU buffers, lock or disposal check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;

namespace CraftStudio.Render.Map
{
	public class RenderedMapChunk : IDisposable
	{
		#region Attributes management

		/// <summary>
		/// Paired with mlIndexBuffers by position: entry i of one list is drawn with entry i of the
		/// other. A build always adds one buffer to each list together.
		/// </summary>
		private List<VertexBuffer> mlVertexBuffers;

		private List<IndexBuffer> mlIndexBuffers;

		/// <summary>
		/// Once set, later builds discard what they create instead of installing it, so a disposed
		/// chunk never holds buffers again.
		/// </summary>
		private bool mbDisposed = false;

		private readonly object mBuildLock = new object();

		#endregion

		#region Initialization

		public RenderedMapChunk()
		{
			mlVertexBuffers = new List<VertexBuffer>();
			mlIndexBuffers = new List<IndexBuffer>();
		}
		
		#endregion

		#region Disposal

		public void Dispose()
		{
			// The check outside the lock only skips repeated calls. The flag is set inside
			// lock(this), which is also where a build checks it before installing buffers.
			if (mbDisposed) { return; }

			lock (this)
			{
				foreach (var vertexBuffer in mlVertexBuffers) { vertexBuffer.Dispose(); }
				foreach (var indexBuffer in mlIndexBuffers) { indexBuffer.Dispose(); }
				mlVertexBuffers.Clear();
				mlIndexBuffers.Clear();
				mbDisposed = true;
			}
		}

		#endregion

		#region Drawing

		public void Draw()
		{
			lock (this)
			{
				// A chunk with no geometry has empty lists, so no draw call is made. Each pair's
				// primitive count is its index count / 3, so 36 indices give 12 triangles.
				for (int i = 0; i < mlVertexBuffers.Count; i++)
				{
					VertexBuffer vertexBuffer = mlVertexBuffers[i];
					IndexBuffer indexBuffer = mlIndexBuffers[i];

					vertexBuffer.GraphicsDevice.SetVertexBuffer(vertexBuffer);
					vertexBuffer.GraphicsDevice.Indices = indexBuffer;
	
					vertexBuffer.GraphicsDevice.DrawIndexedPrimitives(
						PrimitiveType.TriangleList,
						0, 0,
						mlVertexBuffers[i].VertexCount, 0,
						mlIndexBuffers[i].IndexCount / 3);
				}
			}
		}

		#endregion

		#region Initialisation

		public void CreateGeometry(
			GraphicsDevice _graphicsDevice,
			Matrix _matrix,
			MapChunk _chunk,
			BlockType[] _aBlockTypes,
			ushort _uiTileSize,
			Vector2 _vTileSetSize)
		{
			// Builds of one chunk take turns. No lock is shared between chunks: a pool thread's
			// build waits for the main thread to create its buffers, and the main thread builds
			// chunks itself (MapRenderer.WarmUp).
			lock (mBuildLock)
			{
				// A chunk that was already disposed skips the whole walk.
				if (mbDisposed) { return; }

				List<VertexPositionNormalTexture> lVertices = new List<VertexPositionNormalTexture>();
				List<ushort> lIndices = new List<ushort>();
				List<VertexBuffer> lVertexBuffers = new List<VertexBuffer>();
				List<IndexBuffer> lIndexBuffers = new List<IndexBuffer>();
				// The index of the first vertex of the next primitive inside the buffer being
				// filled. It goes back to 0 each time a buffer is finished.
				ushort uiCurrentVertexIndex = 0;

				for (ushort z = 0; z < MapChunk.ChunkDepth; z++)
				{
					for (ushort y = 0; y < MapChunk.ChunkHeight; y++)
					{
						for (ushort x = 0; x < MapChunk.ChunkWidth; x++)
						{
							// Get the block type
							int iBlockIndex =
								z * MapChunk.ChunkWidth * MapChunk.ChunkHeight +
								y * MapChunk.ChunkWidth + x;
							// ID 255 produces no geometry. Every other ID indexes _aBlockTypes
							// directly.
							byte bID = _chunk.BlockIDs[iBlockIndex];
							BlockOrientation orientation = (BlockOrientation)_chunk.BlockOrientations[iBlockIndex];

							// Create the geometry
							if (bID != 255)
							{
								BlockShape[] aOrientedShape = new BlockShape[6];
								Primitive primitive = BlockGeometryGenerator.CreateBlock(
									_aBlockTypes[bID],
									_uiTileSize,
									_vTileSetSize,
									orientation,
									aOrientedShape);

								if (primitive != null)
								{
									// Keeps every 16-bit index below ushort.MaxValue. For example,
									// 65520 vertices already queued plus a 24-vertex primitive
									// gives 65544, so the queued data is flushed first and the
									// primitive starts at index 0 of a new buffer.
									if (uiCurrentVertexIndex + primitive.Vertices.Length >= ushort.MaxValue)
									{
										// Finish this buffer and start a new one
										if (mbDisposed) { lVertexBuffers.ForEach(b => b.Dispose()); lIndexBuffers.ForEach(b => b.Dispose()); return; }
										VertexBuffer vertexBuffer = new VertexBuffer(
											_graphicsDevice,
											VertexPositionNormalTexture.VertexDeclaration,
											lVertices.Count,
											BufferUsage.WriteOnly);
										vertexBuffer.SetData<VertexPositionNormalTexture>(lVertices.ToArray());
										IndexBuffer indexBuffer = new IndexBuffer(
											_graphicsDevice,
											IndexElementSize.SixteenBits,
											lIndices.Count,
											BufferUsage.WriteOnly);
										indexBuffer.SetData<ushort>(lIndices.ToArray());
										lVertexBuffers.Add(vertexBuffer);
										lIndexBuffers.Add(indexBuffer);
	
										// Clearing the lists and resetting the counter makes the
										// next primitive's indices relative to the new buffer.
										lVertices.Clear();
										lIndices.Clear();
										uiCurrentVertexIndex = 0;
									}
	
									// Converts grid coordinates to units using the tile size / 16.
									// For example, x = 2 with a tile size of 32 gives 4. The
									// offset is added before _matrix, so the matrix acts on
									// chunk-local positions.
									Vector3 vPosition = new Vector3(x, y, z) * _uiTileSize * 0.0625f;
	
									foreach (var vertex in primitive.Vertices)
									{
										// The vertex is a struct, so only this copy is moved. The
										// primitive's own vertices keep their local positions.
										VertexPositionNormalTexture transformVertex = vertex;
										transformVertex.Position = Vector3.Transform(transformVertex.Position + vPosition, _matrix);
	
										lVertices.Add(transformVertex);
									}
									foreach (var index in primitive.Indices)
									{
										ushort iIndex = (ushort)index;
										// Shifts the local index by the number of vertices already
										// in this buffer. With 48 queued, local index 2 becomes
										// 50.
										lIndices.Add((ushort)(uiCurrentVertexIndex + iIndex));
									}
	
									uiCurrentVertexIndex += (ushort)primitive.Vertices.Length;
								}
							}
						}
					}
				}

				// Dispose may have run during the build; the new buffers are then released unused.
				if (mbDisposed) { lVertexBuffers.ForEach(b => b.Dispose()); lIndexBuffers.ForEach(b => b.Dispose()); return; }
				// Flushes whatever is left after the last split. An empty chunk ends up with no
				// buffers at all.
				if (lVertices.Count > 0)
				{
					VertexBuffer vertexBuffer = new VertexBuffer(
						_graphicsDevice,
						VertexPositionNormalTexture.VertexDeclaration,
						lVertices.Count,
						BufferUsage.WriteOnly);
					vertexBuffer.SetData<VertexPositionNormalTexture>(lVertices.ToArray());
					lVertexBuffers.Add(vertexBuffer);
					IndexBuffer indexBuffer = new IndexBuffer(
						_graphicsDevice,
						IndexElementSize.SixteenBits,
						lIndices.Count,
						BufferUsage.WriteOnly);
					indexBuffer.SetData<ushort>(lIndices.ToArray());
					lIndexBuffers.Add(indexBuffer);
	
					lVertices.Clear();
					lIndices.Clear();
				}

				lock (this)
				{
					// Swapping under lock(this) means Draw sees either the old pair of lists or
					// the new one, never a mix. The old buffers are released here, so each build
					// owns its buffers until this point.
					if (mbDisposed) { lVertexBuffers.ForEach(b => b.Dispose()); lIndexBuffers.ForEach(b => b.Dispose()); return; }
					foreach (var vertexBuffer in mlVertexBuffers) { vertexBuffer.Dispose(); }
					foreach (var indexBuffer in mlIndexBuffers) { indexBuffer.Dispose(); }
					mlVertexBuffers = lVertexBuffers;
					mlIndexBuffers = lIndexBuffers;
				}
			}
		}

		
		#endregion

		#region Exports

		/// <summary>
		/// Export variant: it uses no device, so the tileset size passed is Vector2.Zero and only
		/// positions are kept. Both ref lists are replaced, and each vertex adds X, Y, Z as three
		/// floats.
		/// </summary>
		public void CreateGeometry(
			Matrix _matrix,
			MapChunk _chunk,
			BlockType[] _aBlockTypes,
			ushort _uiTileSize,
			ref List<float> lChunkVertices,
			ref List<int> lChunkIndices)
		{
			// Initialize accumulators
			lChunkVertices = new List<float>(18432);
			lChunkIndices = new List<int>(9216);
			// The indices are ints, so this list is never split. The running offset covers the
			// whole chunk, and a second primitive following a 24-vertex one has its indices
			// shifted by 24.
			int iCurrentIndex = 0;

			// Loop on all blocks
			for (ushort z = 0; z < MapChunk.ChunkDepth; z++)
			{
				for (ushort y = 0; y < MapChunk.ChunkHeight; y++)
				{
					for (ushort x = 0; x < MapChunk.ChunkWidth; x++)
					{
						// Get the block type
						int iBlockIndex =
							z * MapChunk.ChunkWidth * MapChunk.ChunkHeight +
							y * MapChunk.ChunkWidth + x;
						byte bID = _chunk.BlockIDs[iBlockIndex];
						BlockOrientation orientation = (BlockOrientation)_chunk.BlockOrientations[iBlockIndex];

						// Create the geometry
						if (bID != 255)
						{
							BlockShape[] aOrientedShape = new BlockShape[6];
							Primitive primitive = BlockGeometryGenerator.CreateBlock(
								_aBlockTypes[bID],
								_uiTileSize,
								Vector2.Zero,
								orientation,
								aOrientedShape);

							if (primitive != null)
							{
								Vector3 vPosition = new Vector3(x, y, z) * _uiTileSize * 0.0625f;

								foreach (var vertex in primitive.Vertices)
								{
									Vector3 vTransformedVertex = Vector3.Transform(
										vertex.Position + vPosition, _matrix);
									lChunkVertices.Add(vTransformedVertex.X);
									lChunkVertices.Add(vTransformedVertex.Y);
									lChunkVertices.Add(vTransformedVertex.Z);
								}
								foreach (var index in primitive.Indices)
								{
									ushort iIndex = (ushort)index;
									lChunkIndices.Add(iCurrentIndex + iIndex);
								}

								iCurrentIndex += primitive.Vertices.Length;
							}
						}
					}
				}
			}
		}

		#endregion
	}
}
