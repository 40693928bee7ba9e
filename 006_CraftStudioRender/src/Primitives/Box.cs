using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Primitives
{
	/// <summary>
	/// A box centred on the origin. Its quads face -Z, +Z, +X, -Y, -X and +Y in that order, which
	/// the map ray test reads to find the neighbouring block.
	/// </summary>
	public class Box : Primitive
	{
		public Box(Vector3 _vSize)
		{
			BuildArraysForQuads(6);

			SetupQuadNormal(0, -Vector3.UnitZ);
			SetupQuadNormal(1, Vector3.UnitZ);
			SetupQuadNormal(2, Vector3.UnitX);
			SetupQuadNormal(3, -Vector3.UnitY);
			SetupQuadNormal(4, -Vector3.UnitX);
			SetupQuadNormal(5, Vector3.UnitY);

			Setup(_vSize);
		}

		/// <summary>
		/// Moves the corners only, so a box can be resized for each test.
		/// </summary>
		public void Setup(Vector3 _vSize)
		{
			Vector3 A = new Vector3(-0.5f, 0.5f, -0.5f) * _vSize;
			Vector3 B = new Vector3(0.5f, 0.5f, -0.5f) * _vSize;
			Vector3 C = new Vector3(0.5f, -0.5f, -0.5f) * _vSize;
			Vector3 D = new Vector3(-0.5f, -0.5f, -0.5f) * _vSize;
			Vector3 E = new Vector3(0.5f, 0.5f, 0.5f) * _vSize;
			Vector3 F = new Vector3(-0.5f, 0.5f, 0.5f) * _vSize;
			Vector3 G = new Vector3(-0.5f, -0.5f, 0.5f) * _vSize;
			Vector3 H = new Vector3(0.5f, -0.5f, 0.5f) * _vSize;

			SetupQuadPositions(0, A, B, C, D);
			SetupQuadPositions(1, E, F, G, H);
			SetupQuadPositions(2, B, E, H, C);
			SetupQuadPositions(3, H, G, D, C);
			SetupQuadPositions(4, F, A, D, G);
			SetupQuadPositions(5, B, A, F, E);
		}
	}
}
