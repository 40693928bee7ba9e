/*
 * Connects the game instance to the shared renderer: each renderer update first lets every active
 * camera set itself up, and renderable collection gathers what the cached game objects report for
 * the given view. It draws nothing itself and never reports a ray hit.
 */
using System.Collections.Generic;

using CraftStudio.Render;

using Microsoft.Xna.Framework;

namespace CraftStudioRuntime.InGame
{
    class GameRenderer : Renderable
    {
        public GameInstance GameInstance { get; private set; }

        public GameRenderer(GameInstance _gameInstance)
            : base(_gameInstance.Renderer)
        {
            GameInstance = _gameInstance;
        }

        public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
        {
            _fDistance = float.MaxValue;
            _vNormal = Vector3.Zero;
            return false;
        }

        public override void Update(float _fElapsedTime)
        {
            foreach (Components.Camera camera in GameInstance.ActiveCameras)
            {
                camera.SetupRendering();
            }


            base.Update(_fElapsedTime);
        }

        /// <summary>
        /// Uses the snapshot taken in GameInstance.Update, so objects created after that snapshot
        /// are not collected until the next frame.
        /// </summary>
        public override List<IRenderable> GetRenderablesInFrustum(Matrix _mtxWorldView)
        {
            // Collect renderables from game objects
            List<IRenderable> lRenderables = new List<IRenderable>();
            foreach (GameObject gameObject in GameInstance.CachedGameObjects)
            {
                lRenderables.AddRange(gameObject.GetRenderablesInFrustum(_mtxWorldView));
            }
            return lRenderables;
        }

        public override void Draw()
        {
        }
    }
}
