using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
	/// <summary>
	/// Vertices and triangle-list indices of a shape. Quads take four vertices each, their corners
	/// listed top-right, top-left, bottom-left, bottom-right as seen from outside.
	/// </summary>
	public abstract class Primitive
	{
		public VertexPositionNormalTexture[] Vertices;
		public short[] Indices;

		/// <summary>
		/// Two triangles per quad, wound clockwise as seen from outside, so counter-clockwise culling
		/// keeps the outside faces.
		/// </summary>
		protected void BuildArraysForQuads(int _iQuadCount)
		{
			Vertices = new VertexPositionNormalTexture[_iQuadCount * 4];
			Indices = new short[_iQuadCount * 6];
			for (int i = 0; i < _iQuadCount; i++)
			{
				Indices[i * 6 + 0] = (short)(i * 4 + 0);
				Indices[i * 6 + 1] = (short)(i * 4 + 2);
				Indices[i * 6 + 2] = (short)(i * 4 + 1);
				Indices[i * 6 + 3] = (short)(i * 4 + 0);
				Indices[i * 6 + 4] = (short)(i * 4 + 3);
				Indices[i * 6 + 5] = (short)(i * 4 + 2);
			}
		}

		protected void SetupQuadPositions(int _iQuad, params Vector3[] _aPositions)
		{
			for (int i = 0; i < 4; i++)
				Vertices[_iQuad * 4 + i].Position = _aPositions[i];
		}

		protected void SetupQuadNormal(int _iQuad, Vector3 _vNormal)
		{
			for (int i = 0; i < 4; i++)
				Vertices[_iQuad * 4 + i].Normal = _vNormal;
		}

		protected void SetupQuadUV(int _iQuad, Vector2[] _aUVs)
		{
			for (int i = 0; i < 4; i++)
				Vertices[_iQuad * 4 + i].TextureCoordinate = _aUVs[i];
		}
	}

	/// <summary>
	/// A primitive that can also be drawn as a line list.
	/// </summary>
	public interface ILinePrimitive
	{
		short[] LineIndices { get; }
	}
}
