using System;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
    /// <summary>
    /// A flat ring on the XZ plane, built as a triangle strip of quads between the outer radius and
    /// the hole radius.
    /// </summary>
    public class Disc : Primitive
    {
        public Disc(float _fBaseRadius = 0.5f, float _fHoleRadius = 0f, int _iSides = 32)
        {
            // Even indices hold outer-rim points and odd indices hold inner-rim points, one pair
            // per side.
            Vertices = new VertexPositionNormalTexture[_iSides * 2];
            double angleStep = 2 * Math.PI / _iSides;
            // Starts half a step back so that one side's midpoint lies on the +X axis.
            double positionAngle = -angleStep / 2f;
            for (int i = 0; i < _iSides; i++)
            {
                Vertices[i * 2] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(positionAngle) * _fBaseRadius, 0, (float)Math.Sin(positionAngle) * _fBaseRadius), Vector3.Zero, Vector2.Zero);
                Vertices[i * 2 + 1] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(positionAngle) * _fHoleRadius, 0, (float)Math.Sin(positionAngle) * _fHoleRadius), Vector3.Zero, Vector2.Zero);
                positionAngle += angleStep;
            }

            // Six indices per side, for two triangles, both wound clockwise as seen from above. The
            // modulo wraps the last side back to the first pair. Indices are shorts, so _iSides * 2
            // must fit in a short.
            Indices = new short[_iSides * 3 * 2];
            for (int i = 0; i < _iSides; i++)
            {
                Indices[i * 6] = (short)(i * 2);
                Indices[i * 6 + 1] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 2] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 3] = (short)((i * 2 + 1) % Vertices.Length);
                Indices[i * 6 + 4] = (short)((i * 2 + 2) % Vertices.Length);
                Indices[i * 6 + 5] = (short)((i * 2 + 3) % Vertices.Length);
            }
        }
    }
}
