/*
 * Draws one map's chunks with a single tile-set texture and answers ray hit tests against its
 * blocks. Chunk caching, geometry building and ray casting come from the base class. Assigning a
 * new map drops every cached chunk so later draws rebuild them. WarmUp can fill the cache for the
 * chunks around the camera before drawing. TileSetTexture must be set before WarmUp or Draw, since
 * both read its width and height.
 */
using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Map
{
    /// <summary>
    /// A renderer for a map.
    /// </summary>
    public class MapRenderer : BaseMapRenderer
    {
        /// <summary>
        /// Its width and height are passed to chunk geometry building, together with the tile size.
        /// </summary>
        public Texture2D TileSetTexture;

        private CraftStudioCommon.ProjectData.Map mMap;

        /// <summary>
        /// The map to draw
        /// </summary>
        public CraftStudioCommon.ProjectData.Map Map
        {
            get { return mMap; }
            set
            {
                mMap = value;
                // Cached geometry was built from the previous map, so it is discarded here.
                ClearAllRenderedChunks();
            }
        }

        /// <summary>
        /// Creates a map renderer for the given map.
        /// </summary>
        public MapRenderer(Renderer _renderer, CraftStudioCommon.ProjectData.Map _map) : base(_renderer)
        {
            mMap = _map;
        }

        /// <summary>
        /// Warms up the map renderer by pre-rendering all the chunks around the camera center.
        /// </summary>
        public void WarmUp(Dictionary<IntVector3, MapChunk> _aChunks)
        {
            Vector2 vTileSetSize = new Vector2(TileSetTexture.Width, TileSetTexture.Height);
            List<IntVector3> aChunkCenters = GetCameraCenterChunks();
            foreach (IntVector3 vChunkCenter in aChunkCenters)
            {
                MapChunk chunk;
                if (_aChunks.TryGetValue(vChunkCenter, out chunk))
                {
                    if (!maRenderedChunks.ContainsKey(vChunkCenter))
                    {
                        RenderedMapChunk renderedChunk = new RenderedMapChunk();
                        maRenderedChunks[vChunkCenter] = renderedChunk;
                        // Each chunk is positioned by its location matrix and textured from the
                        // tile set's block types and tile size.
                        renderedChunk.CreateGeometry(Renderer.Game.GraphicsDevice, GetChunkLocationMatrix(vChunkCenter), chunk, TileSet.BlockTypes, TileSet.TileSize, vTileSetSize);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the map.
        /// </summary>
        public override void Draw()
        {
            // Texture, colour and the HalfChunkOffset translation are all set before ApplyEffect.
            // The pushed matrix is popped once the chunks are drawn.
            Renderer.SetTexture(TileSetTexture);

            Renderer.SetColor(ColorModulation, Opacity);

            Renderer.PushWorldMatrix(Matrix.CreateTranslation(HalfChunkOffset));
            Renderer.ApplyEffect();
            Renderer.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // Same size vector as in WarmUp, so drawn and warmed-up chunks get the same UV input.
            Vector2 vTileSetSize = new Vector2(TileSetTexture.Width, TileSetTexture.Height);

            //Draw the chunks.
            RenderChunks(mMap.Chunks, vTileSetSize);

            Renderer.PopWorldMatrix();
        }

        /// <summary>
        /// Check if a ray intersect with the map.
        /// </summary>
        public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            // The hit and adjacent block positions are computed here but dropped. Callers that
            // need them use the overload below.
            IntVector3 vHitBlockPosition;
            IntVector3 vAdjacentBlockPosition;

            return RayIntersects(_ray, mMap.Chunks, out vHitBlockPosition, out vAdjacentBlockPosition, out _fDistance, out _vNormal);
        }
        
        /// <summary>
        /// Runs the same test against the current map's chunks and also reports the hit block
        /// position and an adjacent block position.
        /// </summary>
        public bool RayIntersects(Ray _ray, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fDistance, out Vector3 _vNormal)
        {
            return RayIntersects(_ray, mMap.Chunks, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fDistance, out _vNormal);
        }
    }
}
