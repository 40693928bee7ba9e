/*
 * Draws a map asset at its game object's global transform by wrapping a render-layer map renderer.
 * The constructor resolves the map and its tile set from the game package, marks the map as used
 * by this component and takes the tile set texture from the shared texture cache. The Map and
 * TileSet setters keep that usage record and the cached texture paired with whatever asset is
 * current when assets are replaced. A callback supplies one center chunk per camera, in the map's
 * local space. OnDestroy releases the usage record, the texture and the rendered chunks before the
 * base class clears the Lua links.
 */
using System.Collections.Generic;
using CraftStudio.Render;
using CraftStudio.Render.Map;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using MapRendererComponent = CraftStudioCommon.ProjectData.Components.MapRenderer;

namespace CraftStudioRuntime.InGame.Components
{
    internal class MapRenderer : Component, IRenderable
    {
        /// <summary>
        /// The old map's usage record is cleared before the new map is stored and recorded.
        /// Assigning null only clears.
        /// </summary>
        public CraftStudioCommon.ProjectData.Map Map { get { return Renderer.Map; } set
            {
                if (Renderer.Map != null)
                {
                    GameObject.GameInstance.ClearAssetUsedByComponent(Renderer.Map.Id, this);
                }
                Renderer.Map = value;
                if (Renderer.Map != null)
                {
                    GameObject.GameInstance.MarkAssetUsedByComponent(Renderer.Map.Id, this);
                }
            } 
        }
        public CraftStudioCommon.ProjectData.TileSet TileSet { get { return Renderer.TileSet; } set
            {
                if (Renderer.TileSet != null)
                {
                    // Gives back the texture fetched for the previous tile set before fetching one
                    // for the new tile set. With null, the renderer is left without a texture.
                    GameObject.GameInstance.AssetTextureCache.ReleaseTexture(Renderer.TileSet.Id);
                }
                Renderer.TileSet = value;
                if (Renderer.TileSet != null)
                {
                    Renderer.TileSetTexture = GameObject.GameInstance.AssetTextureCache.GetTexture(Renderer.TileSet.Id, Renderer.TileSet.Texture.RawData);
                }
                else
                {
                    Renderer.TileSetTexture = null;
                }
            } 
        }

        public CraftStudio.Render.Map.MapRenderer Renderer
        {
            get;
            private set;
        }

        public MapRenderer(GameObject _obj, MapRendererComponent _component) : base(_obj)
        {
            // Exposes this component's Lua table on the object's table under mapRenderer.
            GameObject.LuaSelf["mapRenderer"] = LuaSelf;
            CraftStudioCommon.ProjectData.Map map;
            // A missing map is not an error. The renderer is built with no map and no tile set, so
            // Draw and WarmUp do nothing until a tile set, and for Draw also a map, is assigned.
            if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(_component.MapId, out map))
            {
                Renderer = new CraftStudio.Render.Map.MapRenderer(GameObject.GameInstance.Renderer, null);
            }
            else
            {
                GameObject.GameInstance.MarkAssetUsedByComponent(map.Id, this);

                CraftStudioCommon.ProjectData.TileSet tileSet;
                // Unlike a missing map, a missing tile set throws, and by then the map is already
                // marked as used.
                if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(map.TileSetId, out tileSet))
                    throw new CraftStudioRuntimeException(string.Format("No such tile set in game package: {0}", map.TileSetId));

                Renderer = new CraftStudio.Render.Map.MapRenderer(GameObject.GameInstance.Renderer, map);

                Renderer.TileSet = tileSet;
                // Fills the tile set and texture directly rather than through the property, since
                // there is no previous tile set to release.
                Renderer.TileSetTexture = GameObject.GameInstance.AssetTextureCache.GetTexture(Renderer.TileSet.Id, Renderer.TileSet.Texture.RawData);
                Renderer.Opacity = _component.Opacity;
            }
            // Camera positions are in world space. Inverting the object's global matrix brings
            // them into the map's space, so each camera yields one proximity center chunk.
            Renderer.GetCameraCenterChunks = () =>
            {
                var mtxInvPos = Matrix.Invert(GameObject.Transform.ComputeGlobalMatrix());
                var chunks = new List<IntVector3>();
                foreach (var camera in Renderer.Renderer.Cameras)
                {
                    chunks.Add(Renderer.GetProximityCubeCenterChunk(Vector3.Transform(camera.Position, mtxInvPos)));
                }
                return chunks;
            };
        }

        public override void WarmUp()
        {
            if (TileSet == null)
                return;
            // Hands every chunk of the map to the renderer's warm-up, but only once a tile set is
            // present.
            Renderer.WarmUp(Map.Chunks);
        }

        public override void Update(float _fElapsedTime)
        {}

        public override bool ShouldRender(Matrix _mtxViewProj)
        {
            // Ignores the view-projection matrix, so the map is never culled at this level.
            return true;
        }

        public override void MarkMapChunkDirty(IntVector3 _chunkLocation)
        {
            Renderer.MarkChunkDirty(_chunkLocation);
        }

        public void Draw()
        {
            if (Map != null && TileSet != null)
            {
                // The matrix is popped right after drawing, so later draws don't inherit this
                // object's transform.
                GameObject.GameInstance.Renderer.PushWorldMatrix(GameObject.Transform.ComputeGlobalMatrix());
                Renderer.Draw();
                GameObject.GameInstance.Renderer.PopWorldMatrix();
            }
        }

        public override void OnDestroy()
        {
            // Order matters. Map and TileSet go through their setters, which both read Renderer,
            // so the usage record and the texture are released while Renderer still exists.
            // Renderer is nulled only after that.
            Map = null;
            Renderer.ClearAllRenderedChunks();
            TileSet = null;
            Renderer.TileSetTexture = null;
            Renderer = null;
            base.OnDestroy();
        }
    }
}
