/*
 * Game-object component that draws a model asset and drives its animation. The constructor looks
 * up the model in the game package, takes a texture from the shared asset texture cache keyed by
 * model id, and gives the render-side renderer its own clone of the model's node tree. The Model
 * setter and OnDestroy release that cached texture. Each Update advances the current
 * ModelAnimationPlayback while playback is enabled, then poses the cloned tree from the model's
 * own tree and marks the bounds dirty. ShouldRender culls against the view frustum, and Draw
 * brackets the renderer's draw with the object's world matrix.
 */
using CraftStudio.Render.Model;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;

namespace CraftStudioRuntime.InGame.Components
{
    class ModelRenderer : Component, CraftStudio.Render.IRenderable
    {
        /// <summary>
        /// Separate from whether an animation is set: StopAnimationPlayback clears it without
        /// dropping the playback, so time freezes but Update still poses the tree.
        /// </summary>
        private bool mbIsAnimationPlaybackEnabled = true;

        /// <summary>
        /// Holds the posed node tree, texture and opacity; OnDestroy sets it to null, so members
        /// that use it assume the component is still alive.
        /// </summary>
        public CraftStudio.Render.Model.ModelRenderer Renderer;

        public ModelAnimationPlayback ModelAnimationPlayback;

        private Model mModel;
        public Model Model
        {
            get { return mModel; }
            set
            {
                // Releases the texture reference taken for the previous model before the new one
                // is acquired; the cache is keyed by model id.
                if (mModel != null)
                {
                    GameObject.GameInstance.AssetTextureCache.ReleaseTexture(mModel.Id);
                }

                mModel = value;

                if (mModel != null)
                {
                    // Cloned so that posing in Update rewrites this copy and leaves the asset's
                    // own node tree as the reference it reads from.
                    Renderer.ModelNodeTree = mModel.NodeTree.Clone();
                    Renderer.Texture = GameObject.GameInstance.AssetTextureCache.GetTexture(Model.Id, Model.Texture.RawData);
                }
                else
                {
                    Renderer.ModelNodeTree = null;
                    Renderer.Texture = null;
                }
            }
        }

        /// <summary>
        /// True only when playback is enabled, a playback exists and that playback itself reports
        /// playing.
        /// </summary>
        public bool IsAnimationPlaying { get { return mbIsAnimationPlaybackEnabled && ModelAnimationPlayback != null && ModelAnimationPlayback.IsAnimationPlaying; } }


        /// <summary>
        /// Registers the component on the object's Lua table as modelRenderer, then builds the
        /// renderer with or without a model depending on whether the package holds the asset id.
        /// </summary>
        public ModelRenderer(GameObject _obj, CraftStudioCommon.ProjectData.Components.ModelRenderer _component)
            : base(_obj)
        {
            GameObject.LuaSelf["modelRenderer"] = LuaSelf;

            if (!GameObject.GameInstance.Game.GamePackage.TryGetAsset(_component.ModelId, out mModel))
            {
                // No model found: the renderer starts with no node tree and no texture, and no
                // cache reference is taken.
                Renderer = new CraftStudio.Render.Model.ModelRenderer(GameObject.GameInstance.Renderer, null, null);
            }
            else
            {
                Microsoft.Xna.Framework.Graphics.Texture2D texture = GameObject.GameInstance.AssetTextureCache.GetTexture(Model.Id, Model.Texture.RawData);
                Renderer = new CraftStudio.Render.Model.ModelRenderer(GameObject.GameInstance.Renderer, Model.NodeTree.Clone(), texture);
            }

            Renderer.Opacity = _component.Opacity;
        }

        /// <summary>
        /// Null clears the animation; a non-null one gets a fresh playback object that replaces any
        /// previous one along with its time and loop setting.
        /// </summary>
        public void SetAnimation(ModelAnimation _animation)
        {
            ModelAnimationPlayback = (_animation != null) ? new ModelAnimationPlayback(_animation) : null;
        }

        public ModelAnimation GetAnimation()
        {
            if (ModelAnimationPlayback == null)
                return null;

            return ModelAnimationPlayback.Animation;
        }

        /// <summary>
        /// Re-enables time advance in Update; the loop flag is stored only on a playback that
        /// exists now, so calling this before SetAnimation does not keep it.
        /// </summary>
        public void StartAnimationPlayback(bool _bLoop)
        {
            mbIsAnimationPlaybackEnabled = true;

            if (ModelAnimationPlayback != null)
                ModelAnimationPlayback.Loop = _bLoop;
        }

        public void StopAnimationPlayback()
        {
            mbIsAnimationPlaybackEnabled = false;
        }

        /// <summary>
        /// Seeks with the second argument true, whereas Update's per-frame advance passes false.
        /// </summary>
        public void SetAnimationTime(float _fTime)
        {
            if (ModelAnimationPlayback != null)
                ModelAnimationPlayback.SetTime(_fTime, true);
        }

        /// <summary>
        /// Both time getters report 0 when no animation is set.
        /// </summary>
        public float GetAnimationTime()
        {
            return (ModelAnimationPlayback != null) ? ModelAnimationPlayback.Time : 0.0f;
        }

        public float GetAnimationDuration()
        {
            return (ModelAnimationPlayback != null) ? ModelAnimationPlayback.Duration : 0.0f;
        }

        /// <summary>
        /// Posing runs every frame while a playback and a model exist, even when playback is
        /// stopped, so SetAnimationTime shows up while paused.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            if (ModelAnimationPlayback != null)
            {
                if (mbIsAnimationPlaybackEnabled)
                    ModelAnimationPlayback.SetTime(ModelAnimationPlayback.Time + _fElapsedTime, false);

                if (Model != null)
                {
                    // Writes the pose into the renderer's cloned tree; the bounding box is marked
                    // dirty because the pose can move nodes.
                    ModelAnimationPlayback.SetupNodeTree(Renderer.ModelNodeTree, Model.NodeTree);
                    Renderer.MarkBoundingBoxDirty();
                }
            }
        }

        public override bool ShouldRender(Matrix _mtxViewProj)
        {
            if (mModel == null)
                return false;

            // The frustum is built from world times view-projection, so the renderer's box is
            // tested in model space; anything not fully outside counts as visible.
            BoundingFrustum boundsFrustum = new BoundingFrustum(GameObject.Transform.ComputeGlobalMatrix() * _mtxViewProj);
            return (boundsFrustum.Contains(Renderer.BoundingBox) != ContainmentType.Disjoint);
        }

        public void Draw()
        {
            // The push places the renderer's draw at this object's global matrix, and the pop
            // restores the previous world matrix for the next renderable.
            GameObject.GameInstance.Renderer.PushWorldMatrix(GameObject.Transform.ComputeGlobalMatrix());
            Renderer.Draw();
            GameObject.GameInstance.Renderer.PopWorldMatrix();
        }

        public override void OnDestroy()
        {
            // mModel is nulled directly rather than through the Model setter, which would also
            // touch Renderer.
            if (mModel != null)
                GameObject.GameInstance.AssetTextureCache.ReleaseTexture(mModel.Id);

            mModel = null;
            Renderer = null;
            ModelAnimationPlayback = null;

            base.OnDestroy();
        }
    }
}
