/*
 * Builds a wireframe capsule as vertices plus line-index pairs, with no triangles. It has two
 * vertical outlines, one in the XY plane and one in the YZ plane, each made of a top and a bottom
 * half-circle joined by straight sides. It also has two horizontal rings at the ends of the
 * straight section. With S hemisphere sides there are 8S vertices in four runs of 2S, and each run
 * is linked into a closed loop.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CraftStudio.Render.Primitives
{
	public class CapsuleBV : Primitive, ILinePrimitive
	{

		public short[] LineIndices { get; private set; }

		public CapsuleBV(float _fRadius, float _fHeight, int _iHemisphereSides = 16)
		{
			// Normals and texture coordinates stay zero. For example, S=16 gives 128 vertices and
			// 256 indices; S must be at least 2, and 8S must fit in a short index.
			Vertices = new VertexPositionNormalTexture[_iHemisphereSides * 2 * 4];
			LineIndices = new short[_iHemisphereSides * 2 * 4 * 2];
			
			// Upper hemisphere & ring.
			double dAngleIncrement = Math.PI / (_iHemisphereSides - 1);
			double dAngleHemisphere = 0.0;
			double dAngleRing = Math.PI * 2 / (_iHemisphereSides * 2);
			// Starts half a ring step back, so the ring points straddle the X axis instead of one
			// sitting on it.
			double dAngleOffset = -dAngleRing / 2.0;
			
			for (int i = 0; i < _iHemisphereSides; i++)
			{
				Vertices[i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(dAngleHemisphere) * _fRadius, _fHeight / 2 + (float)Math.Sin(dAngleHemisphere) * _fRadius, 0), Vector3.Zero, Vector2.Zero);
				// Lower arcs add π, so they run from the left side, round the bottom, to the
				// right, continuing the outline from where the upper arc ends.
				Vertices[_iHemisphereSides + i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(Math.PI + dAngleHemisphere) * _fRadius, -_fHeight / 2 + (float)Math.Sin(Math.PI + dAngleHemisphere) * _fRadius, 0), Vector3.Zero, Vector2.Zero);

				Vertices[_iHemisphereSides * 2 + i] = new VertexPositionNormalTexture(new Vector3(0, _fHeight / 2 + (float)Math.Sin(dAngleHemisphere) * _fRadius, (float)Math.Cos(dAngleHemisphere) * _fRadius), Vector3.Zero, Vector2.Zero);
				Vertices[_iHemisphereSides * 3 + i] = new VertexPositionNormalTexture(new Vector3(0, -_fHeight / 2 + (float)Math.Sin(Math.PI + dAngleHemisphere) * _fRadius, (float)Math.Cos(Math.PI + dAngleHemisphere) * _fRadius), Vector3.Zero, Vector2.Zero);
				
				dAngleHemisphere += dAngleIncrement;
			}

			// Cylinder & rings.
			for (int i = 0; i < _iHemisphereSides * 2; i++)
			{
				Vertices[_iHemisphereSides * 4 + i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(dAngleOffset) * _fRadius, _fHeight / 2, (float)Math.Sin(dAngleOffset) * _fRadius), Vector3.Zero, Vector2.Zero);
				Vertices[_iHemisphereSides * 6 + i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(dAngleOffset) * _fRadius, -_fHeight / 2, (float)Math.Sin(dAngleOffset) * _fRadius), Vector3.Zero, Vector2.Zero);

				dAngleOffset += dAngleRing;
			}
			
			// Links.
			for (int i = 0; i < _iHemisphereSides * 2; i++)
			{
				// Linking each index to the next within its run of 2S, wrapping at the end, turns
				// the upper-arc end into a vertical side edge down to the lower-arc start, and
				// joins the lower-arc end back to the first vertex as the other side.
				LineIndices[i * 2] = (short)i;
				LineIndices[i * 2 + 1] = (short)((i + 1) % (_iHemisphereSides * 2));
				LineIndices[(_iHemisphereSides * 2 + i) * 2] = (short)(_iHemisphereSides * 2 + i);
				LineIndices[(_iHemisphereSides * 2 + i) * 2 + 1] = (short)(_iHemisphereSides * 2 + ((i + 1) % (_iHemisphereSides * 2)));

				LineIndices[(_iHemisphereSides * 4 + i) * 2] = (short)(_iHemisphereSides * 4 + i);
				LineIndices[(_iHemisphereSides * 4 + i) * 2 + 1] = (short)(_iHemisphereSides * 4 + ((i + 1) % (_iHemisphereSides * 2)));
				LineIndices[(_iHemisphereSides * 6 + i) * 2] = (short)(_iHemisphereSides * 6 + i);
				LineIndices[(_iHemisphereSides * 6 + i) * 2 + 1] = (short)(_iHemisphereSides * 6 + ((i + 1) % (_iHemisphereSides * 2)));
			}
		}

	}
}
