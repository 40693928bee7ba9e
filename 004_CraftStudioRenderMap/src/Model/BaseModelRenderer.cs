/*
 * Hit-tests a ray against a tree of model nodes, each treated as a box in its own local space.
 * RayIntersects walks the root nodes, and RayIntersectsBlock recurses into children. A stack of
 * accumulated parent matrices lets each node's box be tested with the ray moved into that node's
 * frame. The nearest hit across the whole tree wins, and the stack is emptied after each query.
 * One Box instance is resized for every node, so two queries on the same renderer must not run at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using CraftStudio.Render.Primitives;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Model
{
    /// <summary>
    /// A renderer for a model.
    /// </summary>
    public abstract class BaseModelRenderer : Renderable
    {
        protected ModelBlock mBlock { get; private set; }
        /// <summary>
        /// Reused by every box test; its size is overwritten for each node.
        /// </summary>
        protected Box mBox { get; private set; }
        /// <summary>
        /// Holds each ancestor's world transform during a ray query, with identity at the bottom.
        /// </summary>
        private Stack<Matrix> mRayMatrixStack;

        /// <summary>
        /// Creates a model renderer.
        /// </summary>
        public BaseModelRenderer(Renderer _renderer) : base(_renderer)
        {
            mBlock = new ModelBlock();
            mBox = new Box(Vector3.One);
            mRayMatrixStack = new Stack<Matrix>();
        }

        /// <summary>
        /// Computes the transformation matrix of a model node.
        /// </summary>
        public Matrix ComputeNodeMatrix(ModelNode _node)
        {
            // With XNA's row-vector order, a point is shifted by PivotOffset, then rotated, then
            // moved to Position. Only translations and a rotation appear, so the matrix keeps
            // lengths; scale is applied to the box size instead.
            return Matrix.CreateTranslation(_node.PivotOffset) * Matrix.CreateFromQuaternion(_node.Orientation) * Matrix.CreateTranslation(_node.Position);
        }

        /// <summary>
        /// Computes the pivot transformation matrix of a model node.
        /// </summary>
        protected Matrix ComputeNodePivotMatrix(ModelNode _node)
        {
            // Same as ComputeNodeMatrix but without the PivotOffset shift.
            return Matrix.CreateFromQuaternion(_node.Orientation) * Matrix.CreateTranslation(_node.Position);
        }

        /// <summary>
        /// Checks if a ray intersects with the model.
        /// </summary>
        protected ModelNode RayIntersects(Ray _ray, NodeTree<ModelNode> _nodeTree, out float _fDistance, out Vector3 _vNormal)
        {
            // Identity gives root nodes no parent transform.
            mRayMatrixStack.Push(Matrix.Identity);

            // With no hit, the result is null, the distance float.MaxValue and the normal zero.
            _fDistance = float.MaxValue;
            _vNormal = Vector3.Zero;
            ModelNode hitNode = null;

            foreach (ModelNode rootNode in _nodeTree.RootNodes)
            {
                // Check intersection with the current root node and its children
                float fDistance;
                Vector3 vNormal;
                ModelNode testNode = RayIntersectsBlock(_ray, rootNode, out fDistance, out vNormal);
                // The comparison is strictly less, so on equal distances the earlier root keeps
                // the hit.
                if (testNode != null && fDistance < _fDistance)
                {
                    _fDistance = fDistance;
                    _vNormal = vNormal;
                    hitNode = testNode;
                }
            }

            // Removes the identity pushed above, so the next query starts from an empty stack.
            mRayMatrixStack.Clear();

            return hitNode;
        }

        private ModelNode RayIntersectsBlock(Ray _ray, ModelNode _block, out float _fDistance, out Vector3 _vNormal)
        {
            // Create the ray from the current block
            Matrix blockMatrix = ComputeNodeMatrix(_block) * mRayMatrixStack.Peek();
            Matrix invBlockMatrix = Matrix.Invert(blockMatrix);
            Ray blockRay = new Ray(Vector3.Transform(_ray.Position, invBlockMatrix),
                                   Vector3.TransformNormal(_ray.Direction, invBlockMatrix));

            // Check intersection with the current node' block
            mBox.Setup(_block.Size.ToVector3() * _block.Scale * 0.0625f);
            float fDistance = float.MaxValue;
            ModelNode hitNode = null;
            float fCurDistance;
            int iQuad;
            if (RayIntersectsPrimitive(ref blockRay, mBox, out fCurDistance, out iQuad, out _vNormal))
            {
                if (fCurDistance < fDistance)
                {
                    fDistance = fCurDistance;
                    hitNode = _block;
                }
            }

            // Children are tested with this node's transform on top of the stack. The pop below
            // restores the parent's transform for the next sibling.
            mRayMatrixStack.Push(blockMatrix);

            // Check intersection with the children nodes' block
            foreach (ModelNode childNode in _block.Children)
            {
                float fChildDistance;
                Vector3 vChildNormal;
                ModelNode testNode = RayIntersectsBlock(_ray, childNode, out fChildDistance, out vChildNormal);
                // A child replaces this node's hit only when strictly nearer, and then its normal
                // is used too.
                if (testNode != null && fChildDistance < fDistance)
                {
                    fDistance = fChildDistance;
                    _vNormal = vChildNormal;
                    hitNode = testNode;
                }
            }

            mRayMatrixStack.Pop();

            _fDistance = fDistance;
            return hitNode;
        }
    }
}
