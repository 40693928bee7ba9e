/*
 * Builds a wireframe sphere from three circles of equal radius around the origin, one in each of
 * the XZ, XY and YZ planes. Vertices are stored circle by circle, and LineIndices holds pairs of
 * vertex indices that join each point to the next one on its own circle. Normals and texture
 * coordinates are left zero, so the data is only useful for drawing lines.
 */
namespace CraftStudio.Render.Primitives {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Represents a sphere.
    /// </summary>
    public class SphereBV : Primitive, ILinePrimitive {
        /// <summary>
        /// Two entries per segment and one segment per vertex, so its length is twice the vertex
        /// count.
        /// </summary>
        public short[] LineIndices {
            get;
            private set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_fRadius" />
        /// <param name="_iSides" />
        public SphereBV(float _fRadius, int _iSides = 32) {
            this.Vertices = new VertexPositionNormalTexture[_iSides * 3];
            // Indices are stored as short, so 3 * _iSides must stay within the short range for
            // every index to be correct.
            this.LineIndices = new short[_iSides * 2 * 3];

            // Interval between 2 points in the circle
            double angleInterval = 2 * Math.PI / _iSides;
            // Starting half a step back places the points on either side of the axes; with 4 sides
            // the angles are -45, 45, 135 and 225 degrees.
            double angle = -angleInterval / 2;

            for (int i = 0; i < _iSides; i++) {
                this.Vertices[i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fRadius, 0, (float)Math.Sin(angle) * _fRadius),
                                                                   Vector3.Zero,
                                                                   Vector2.Zero);
                this.Vertices[_iSides + i] = new VertexPositionNormalTexture(new Vector3((float)Math.Cos(angle) * _fRadius, (float)Math.Sin(angle) * _fRadius, 0),
                                                                             Vector3.Zero,
                                                                             Vector2.Zero);
                this.Vertices[_iSides * 2 + i] = new VertexPositionNormalTexture(new Vector3(0, (float)Math.Cos(angle) * _fRadius, (float)Math.Sin(angle) * _fRadius),
                                                                                 Vector3.Zero,
                                                                                 Vector2.Zero);

                this.LineIndices[i * 2] = (short)i;
                // The modulo joins the last point back to the first, so each circle is closed.
                this.LineIndices[i * 2 + 1] = (short)((i + 1) % _iSides);

                // The second and third circles take the same pattern shifted by _iSides and 2 *
                // _iSides, in both the index slots and the vertex numbers.
                this.LineIndices[(_iSides + i) * 2] = (short)(_iSides + i);
                this.LineIndices[(_iSides + i) * 2 + 1] = (short)(_iSides + (i + 1) % _iSides);

                this.LineIndices[(_iSides * 2 + i) * 2] = (short)(_iSides * 2 + i);
                this.LineIndices[(_iSides * 2 + i) * 2 + 1] = (short)(_iSides * 2 + (i + 1) % _iSides);

                angle += angleInterval;
            }
        }
    }
}
