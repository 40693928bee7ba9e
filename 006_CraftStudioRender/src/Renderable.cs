using System.Collections.Generic;
using CraftStudio.Render.Primitives;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render
{
	/// <summary>
	/// Base of everything the renderer draws: opacity, colour, drawing and ray picking.
	/// </summary>
	public abstract class Renderable : IRenderable
	{
		public Renderer Renderer { get; private set; }

		public float Opacity = 1f;
		public Color ColorModulation = Color.White;

		public Renderable(Renderer _renderer)
		{
			Renderer = _renderer;
		}

		public abstract void Draw();

		public virtual void Update(float _fElapsedTime)
		{
		}

		public abstract bool RayHitTest(Ray _ray, out float _fDistance, out Vector3 _vNormal);

		/// <summary>
		/// A renderable on its own draws itself; containers override this to hand out their parts.
		/// </summary>
		public virtual List<IRenderable> GetRenderablesInFrustum(Matrix _mtxViewProj)
		{
			return new List<IRenderable> { this };
		}

		/// <summary>
		/// Finds the nearest triangle the ray crosses, on either side. The distance is in units of
		/// the ray direction; the normal is the one the primitive gives the triangle's vertices.
		/// </summary>
		protected bool RayIntersectsPrimitive(ref Ray _ray, Primitive _primitive, out float _fDistance, out int _iTriangleIndex, out Vector3 _vNormal)
		{
			_fDistance = float.MaxValue;
			_iTriangleIndex = -1;
			_vNormal = Vector3.Zero;

			for (int i = 0; i + 2 < _primitive.Indices.Length; i += 3)
			{
				Vector3 v0 = _primitive.Vertices[_primitive.Indices[i]].Position;
				Vector3 vEdge1 = _primitive.Vertices[_primitive.Indices[i + 1]].Position - v0;
				Vector3 vEdge2 = _primitive.Vertices[_primitive.Indices[i + 2]].Position - v0;

				// Moller-Trumbore; degenerate triangles (a quad drawn as a triangle) give a zero
				// determinant and are skipped.
				Vector3 p = Vector3.Cross(_ray.Direction, vEdge2);
				float fDet = Vector3.Dot(vEdge1, p);
				if (fDet > -1e-8f && fDet < 1e-8f)
					continue;
				float fInvDet = 1f / fDet;
				Vector3 s = _ray.Position - v0;
				float u = Vector3.Dot(s, p) * fInvDet;
				if (u < 0f || u > 1f)
					continue;
				Vector3 q = Vector3.Cross(s, vEdge1);
				float v = Vector3.Dot(_ray.Direction, q) * fInvDet;
				if (v < 0f || u + v > 1f)
					continue;
				float t = Vector3.Dot(vEdge2, q) * fInvDet;
				if (t >= 0f && t < _fDistance)
				{
					_fDistance = t;
					_iTriangleIndex = i / 3;
					_vNormal = _primitive.Vertices[_primitive.Indices[i]].Normal;
				}
			}

			return _iTriangleIndex >= 0;
		}
	}
}
