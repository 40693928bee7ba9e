/*
 * Builds an open cylinder mesh: rings of vertices at the bottom and top, joined side by side into
 * quads, with zero normals and texture coordinates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
	public class Cylinder : Primitive
	{
		public Cylinder(
			float _fBaseRadius = 0.5f,
			float fHeight = 1f,
			int _iSides = 32)
		{
			// Two vertices per side: the even slot is the bottom ring and the odd slot is the top
			// ring at the same heading.
			Vertices = new VertexPositionNormalTexture[_iSides * 2];
	
			double angle = Math.PI * 2 / _iSides;
			// Starting half a step back centres a side on the +X axis. With 4 sides, the corners
			// sit at -45°, 45°, 135° and 225°.
			double heading = -angle / 2;
			for (int i = 0; i < _iSides; i++)
			{
				Vertices[i * 2] = new VertexPositionNormalTexture(
					new Vector3((float)Math.Cos(heading) * _fBaseRadius, -fHeight / 2, (float)Math.Sin(heading) * _fBaseRadius),
					Vector3.Zero,
					Vector2.Zero);
				Vertices[i * 2 + 1] = new VertexPositionNormalTexture(
					new Vector3((float)Math.Cos(heading) * _fBaseRadius, fHeight / 2, (float)Math.Sin(heading) * _fBaseRadius),
					Vector3.Zero,
					Vector2.Zero);
	
				heading += angle;
			}
	
			// Each side is a quad of two triangles, so 6 indices per side; no caps are built. Both
			// wind clockwise as seen from outside, like Primitive's quads.
			Indices = new short[_iSides * 3 * 2];
			for (int i = 0; i < _iSides; i++)
			{
				Indices[i * 6] = (short)(i * 2);
				// The modulo closes the loop. With 32 sides there are 64 vertices, so the last
				// side's i*2+2 = 64 wraps to vertex 0 and i*2+3 wraps to 1.
				Indices[i * 6 + 1] = (short)((i * 2 + 2) % Vertices.Length);
				Indices[i * 6 + 2] = (short)((i * 2 + 1) % Vertices.Length);
	
				Indices[i * 6 + 3] = (short)((i * 2 + 1) % Vertices.Length);
				Indices[i * 6 + 4] = (short)((i * 2 + 2) % Vertices.Length);
				Indices[i * 6 + 5] = (short)((i * 2 + 3) % Vertices.Length);
			}
		}
	}
}
