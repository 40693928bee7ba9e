using System.Collections.Generic;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Model
{
	/// <summary>
	/// Draws a model's node tree with its texture, one box per node, each node placed relative to
	/// its parent's block centre.
	/// </summary>
	public class ModelRenderer : BaseModelRenderer
	{
		private NodeTree<ModelNode> mModelNodeTree;
		/// <summary>
		/// May be null, in which case nothing is drawn or hit.
		/// </summary>
		public NodeTree<ModelNode> ModelNodeTree
		{
			get { return mModelNodeTree; }
			set { mModelNodeTree = value; MarkBoundingBoxDirty(); }
		}

		public Texture2D Texture;

		private BoundingBox mBoundingBox;
		private bool mbIsBoundingBoxDirty = true;

		/// <summary>
		/// The box around every node, in model space; rebuilt on first read after a change.
		/// </summary>
		public BoundingBox BoundingBox
		{
			get
			{
				if (mbIsBoundingBoxDirty)
				{
					List<Vector3> lCorners = new List<Vector3>();
					if (mModelNodeTree != null)
					{
						foreach (ModelNode rootNode in mModelNodeTree.RootNodes)
							AddNodeCorners(rootNode, Matrix.Identity, lCorners);
					}
					mBoundingBox = (lCorners.Count > 0) ? BoundingBox.CreateFromPoints(lCorners) : new BoundingBox();
					mbIsBoundingBoxDirty = false;
				}
				return mBoundingBox;
			}
		}

		public ModelRenderer(Renderer _renderer, NodeTree<ModelNode> _modelNodeTree, Texture2D _texture)
			: base(_renderer)
		{
			mModelNodeTree = _modelNodeTree;
			Texture = _texture;
		}

		/// <summary>
		/// Call after changing the nodes in place (an animation does).
		/// </summary>
		public void MarkBoundingBoxDirty()
		{
			mbIsBoundingBoxDirty = true;
		}

		private void AddNodeCorners(ModelNode _node, Matrix _parentMatrix, List<Vector3> _lCorners)
		{
			Matrix nodeMatrix = ComputeNodeMatrix(_node) * _parentMatrix;
			Vector3 vHalfSize = _node.Size.ToVector3() * _node.Scale * 0.0625f * 0.5f;
			foreach (Vector3 vCorner in new BoundingBox(-vHalfSize, vHalfSize).GetCorners())
				_lCorners.Add(Vector3.Transform(vCorner, nodeMatrix));

			foreach (ModelNode childNode in _node.Children)
				AddNodeCorners(childNode, nodeMatrix, _lCorners);
		}

		public override void Draw()
		{
			if (mModelNodeTree == null)
				return;

			Renderer.SetTexture(Texture);
			Renderer.SetColor(ColorModulation, Opacity);
			Renderer.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

			Vector2 vTextureSize = (Texture != null) ? new Vector2(Texture.Width, Texture.Height) : Vector2.One;
			foreach (ModelNode rootNode in mModelNodeTree.RootNodes)
				DrawNode(rootNode, vTextureSize);
		}

		/// <summary>
		/// The node's matrix stays pushed while its children are drawn.
		/// </summary>
		private void DrawNode(ModelNode _node, Vector2 _vTextureSize)
		{
			Renderer.PushWorldMatrix(ComputeNodeMatrix(_node));

			mBlock.Setup(_node, _vTextureSize);
			Renderer.ApplyEffect();
			Renderer.Game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mBlock.Vertices, 0, mBlock.Vertices.Length, mBlock.Indices, 0, mBlock.Indices.Length / 3);

			foreach (ModelNode childNode in _node.Children)
				DrawNode(childNode, _vTextureSize);

			Renderer.PopWorldMatrix();
		}

		public override bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal)
		{
			if (mModelNodeTree == null)
			{
				_fDistance = float.MaxValue;
				_vNormal = Vector3.Zero;
				return false;
			}

			return RayIntersects(_ray, mModelNodeTree, out _fDistance, out _vNormal) != null;
		}
	}
}
