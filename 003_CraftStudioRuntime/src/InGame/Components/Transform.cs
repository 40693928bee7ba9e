/*
 * Holds position, orientation and scale relative to the parent node and converts between that
 * local form and world space. It walks the node tree through ParentNodeId, where ushort.MaxValue
 * means there is no parent. Global matrices are rebuilt recursively on each call rather than
 * cached, so every read reflects the parents' current values. Global orientation is built from the
 * ancestors' orientations alone, while global position uses full parent matrices, scale included.
 */
using NLua;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioRuntime.InGame.Components
{
		internal class Transform : Component
		{
				public Vector3 Position, Scale;
				public Quaternion Orientation;

				public Transform(GameObject _obj, CraftStudioCommon.ProjectData.Components.Transform _component) : base(_obj)
				{
						GameObject.LuaSelf["transform"] = LuaSelf;

						Position = _component.Position;
						Orientation = _component.Orientation;
						Scale = _component.Scale;					
				}

				public Matrix ComputeLocalMatrix()
				{
						// XNA uses row vectors, so scale is applied first, then rotation, then
						// translation. For example, scale (2,2,2) with no rotation and position
						// (1,0,0) maps local (1,0,0) to (3,0,0).
						return Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);
				}

				public Matrix ComputeGlobalMatrix()
				{
						Matrix mtxGlobal = ComputeLocalMatrix();
						if (GameObject.ParentNodeId != ushort.MaxValue)
						{
								// Multiplying local by parent applies the parent's transform after
								// this node's own, and the recursion continues up to the root.
								mtxGlobal *= GameObject.GameInstance.NodeTree.NodesById[GameObject.ParentNodeId].Transform.ComputeGlobalMatrix();
						}
						return mtxGlobal;
				}

				public void SetupFromGlobalMatrix(Matrix _matrix)
				{
						Quaternion qOrientation;
						Vector3 vScale, vPosition;
						_matrix.Decompose(out vScale, out qOrientation, out vPosition);
						Vector3 vParentScale = Vector3.One;
						if (GameObject.ParentNodeId != ushort.MaxValue)
						{
								Quaternion qParentOrientation;
								Vector3 vParentPosition;
								GameObject.NodeTree.NodesById[GameObject.ParentNodeId].Transform.ComputeGlobalMatrix().Decompose(out vParentScale, out qParentOrientation, out vParentPosition);
						}
						// The division is per component: a parent scale of 2 and a world scale of
						// 6 give a local scale of 3. A zero parent component gives an infinite or
						// NaN result.
						Scale = vScale / vParentScale;
						SetGlobalPosition(vPosition);
						SetGlobalOrientation(qOrientation);				
				}

				public Vector3 GetGlobalPosition()
				{
						return ComputeGlobalMatrix().Translation;
				}

				public void SetGlobalPosition(Vector3 _vGlobalPosition)
				{
						// The inverse of the parent's global matrix maps the world point into
						// parent space. With no parent, the identity leaves it unchanged.
						Matrix mtxParentInv = GameObject.ParentNodeId != ushort.MaxValue ? Matrix.Invert(GameObject.NodeTree.NodesById[GameObject.ParentNodeId].Transform.ComputeGlobalMatrix()) : Matrix.Identity;
						Position = (Matrix.CreateTranslation(_vGlobalPosition) * mtxParentInv).Translation;
				}

				public Quaternion GetGlobalOrientation()
				{
						Quaternion qParentGlobalOrientation = GetParentGlobalOrientation();
						
						Quaternion qGlobal = qParentGlobalOrientation * Orientation;
						return qGlobal;
				}

				private Quaternion GetParentGlobalOrientation()
				{
						Quaternion qParentGlobalOrientation = Quaternion.Identity;
						GameObject gameObj = GameObject;
						while (gameObj.ParentNodeId != ushort.MaxValue)
						{
								gameObj = gameObj.NodeTree.NodesById[gameObj.ParentNodeId];
								// Each ancestor's orientation is multiplied on the left, so the
								// root ends up leftmost, matching the order used by
								// GetGlobalOrientation.
								qParentGlobalOrientation = gameObj.Transform.Orientation * qParentGlobalOrientation;
						}

						return qParentGlobalOrientation;
				}

				public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
				{
						// Removes the accumulated parent rotation, so that GetGlobalOrientation
						// afterwards returns exactly the requested value.
						Orientation = Quaternion.Inverse(GetParentGlobalOrientation()) * _qGlobalOrientation;						
				}

				public override void Update(float _fElapsedTime)
				{
				}
		}
}
