using CraftStudioCommon;
using CraftStudioCommon.ProjectData;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;
using System.Linq;

namespace CraftStudio.Render.Map
{
    // A class used to render maps.
    public class MapRenderer : BaseMapRenderer
    {
        // The tile set used to render the map to be rendered
        public Texture2D TileSetTexture = null;

        // The map to be rendered
        private Map mMap = null;
        public Map Map
        {
            get
            {
                return mMap;
            }
            set
            {
                mMap = value;
                // A new map invalidates every cached chunk, which is disposed here and rebuilt on
                // the next draw.
                ClearAllRenderedChunks();
            }
        }

        // Constructs a MapRenderer from a map
        public MapRenderer(Renderer _renderer, Map _map)
            : base(_renderer)
        {
            mMap = _map;
        }

        // Creates the geometry for the chunks that are being rendered
        public void WarmUp(Dictionary<IntVector3, MapChunk> _aChunks)
        {
            // TileSetTexture and TileSet have to be set before calling this.
            var vTileSetSize = new Vector2(TileSetTexture.Width, TileSetTexture.Height);

            // Create the geometry of each camera's center chunk right away
            List<IntVector3> lCameraCenterChunks = GetCameraCenterChunks();

            foreach (IntVector3 curCenterChunk in lCameraCenterChunks)
            {
                MapChunk chunk;
                // Only center chunks that exist in the map and have no rendered copy yet are
                // built.
                if (_aChunks.TryGetValue(curCenterChunk, out chunk) && !maRenderedChunks.ContainsKey(curCenterChunk))
                {
                    RenderedMapChunk curRenderedMapChunk;
                    curRenderedMapChunk = new RenderedMapChunk();
                    maRenderedChunks[curCenterChunk] = curRenderedMapChunk;
                    // Built synchronously on the calling thread, unlike the background build used
                    // while drawing, so the chunks around each camera are ready for the first
                    // frame.
                    curRenderedMapChunk.CreateGeometry(Renderer.Game.GraphicsDevice, GetChunkLocationMatrix(curCenterChunk), chunk, TileSet.BlockTypes, TileSet.TileSize, vTileSetSize);
                }
            }
        }

        // Draws the tiles of the map around a camera position and rotation matrix
        public override void Draw()
        {
            // Setup
            Renderer.SetTexture(TileSetTexture);
            Renderer.SetColor(ColorModulation, Opacity);

            // Matches the half-chunk shift used by the ray tests so chunk 0 is centered on the
            // origin.
            Renderer.PushWorldMatrix(Matrix.CreateTranslation(HalfChunkOffset));

            Renderer.ApplyEffect();

            // Use backface culling
            Renderer.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            var vTileSetSize = new Vector2(TileSetTexture.Width, TileSetTexture.Height);

            RenderChunks(mMap.Chunks, vTileSetSize);

            Renderer.PopWorldMatrix();
        }

        // Check if a ray intersects the map
        public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            IntVector3 vHitBlockPosition;
            IntVector3 vAdjacentBlockPosition;
            // Block positions are discarded; only distance and normal are reported.
            return RayIntersects(_ray, mMap.Chunks, out vHitBlockPosition, out vAdjacentBlockPosition, out _fDistance, out _vNormal);
        }

        // Check if a ray intersects the map in block space
        public bool RayIntersects(Ray _ray, out IntVector3 _vHitBlockPosition, out IntVector3 _vAdjacentBlockPosition, out float _fDistance, out Vector3 _vNormal)
        {
            return RayIntersects(_ray, mMap.Chunks, out _vHitBlockPosition, out _vAdjacentBlockPosition, out _fDistance, out _vNormal);
        }
    }
}
