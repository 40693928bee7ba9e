/*
 * Builds a four-sided pyramid mesh from a base square, a base centre and an apex, with each
 * triangle fanned from one of those two centre points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
	public class Pyramid : Primitive
	{
		public Pyramid(
			float _fBaseRadius = 0.5f,
			float fHeight = 1f)
		{
			int iSides = 4;
			// The 4 base corners take slots 0 to 3. Slot 4 is the base centre and slot 5 is the
			// apex.
			Vertices = new VertexPositionNormalTexture[iSides + 2];
	
			double angle = Math.PI * 2 / iSides;
			// Starting at -45° puts the corners at ±45° and ±135°, so the base edges line up with
			// the X and Z axes.
			double heading = -angle / 2;
			for (int i = 0; i < iSides; i++)
			{
				Vertices[i] = new VertexPositionNormalTexture(
					new Vector3((float)Math.Cos(heading) * _fBaseRadius, -fHeight / 2, (float)Math.Sin(heading) * _fBaseRadius),
					Vector3.Zero,
					Vector2.Zero);
	
				heading += angle;
			}

			Vertices[iSides] = new VertexPositionNormalTexture(
					new Vector3(0, -fHeight / 2, 0),
					new Vector3(0, 1, 0),
					Vector2.Zero);
			Vertices[iSides + 1] = new VertexPositionNormalTexture(
					new Vector3(0, fHeight / 2, 0),
					new Vector3(0, 1, 0),
					Vector2.Zero);
	
			// 24 indices in total. The first 12 fan the base from the centre vertex, and the last
			// 12 fan the sides up to the apex.
			Indices = new short[iSides * 3 * 2];
			for (int i = 0; i < iSides; i++)
			{
				Indices[i * 3] = (short)i;
				// For the last corner (i = 3) this wraps to 0, which closes both fans.
				Indices[i * 3 + 1] = (short)((i + 1) % iSides);
				Indices[i * 3 + 2] = (short)iSides;

				Indices[iSides * 3 + i * 3] = (short)i;
				Indices[iSides * 3 + i * 3 + 1] = (short)((i + 1) % iSides);
				Indices[iSides * 3 + i * 3 + 2] = (short)(iSides + 1);
			}
		}
	}
}
