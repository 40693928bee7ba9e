/*
 * Generates a UV sphere centered on the origin, with resolution rows from top pole to bottom and
 * resolution segments around each row. All vertices are filled row by row first, then indices join
 * each pair of neighbouring rows with two triangles per cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives {
    public class Sphere : Primitive {
        public Sphere(int _iResolution, float _fRadius = 0.5f) {
            int stacks = _iResolution;
            int slices = _iResolution;
            // Each row has one extra vertex because longitude 0 and 2π share a position but need u
            // values of 0 and 1. Resolution 4 gives 5×5 = 25 vertices.
            Vertices = new VertexPositionNormalTexture[(stacks + 1) * (slices + 1)];

            const float _pi = (float)Math.PI;
            const float _2pi = _pi * 2f;

            float angleLatitude, angleLongitude;
            float deltaLatitude = _pi / slices;
            float deltaLongitude = _2pi / stacks;
            float r, axis, y, x, z;
            
            // Generate the group of stacks for the sphere
            int index = 0;
            for (int i = 0; i <= slices; i++) {
                angleLatitude = _pi / 2 - i * deltaLatitude;
                y = _fRadius * (float)Math.Sin(angleLatitude);
                // The negative sign puts each row's j = 0 vertex on −Z. At the poles r is about 0,
                // so a whole row collapses to one point with differing u.
                r = -_fRadius * (float)Math.Cos(angleLatitude);
                
                // Generate the group of segments for the current stack
                for (int j = 0; j <= stacks; j++) {
                    angleLongitude = j * deltaLongitude;
                    x = r * (float)Math.Sin(angleLongitude);
                    z = r * (float)Math.Cos(angleLongitude);
                    // The normal is the position itself, so its length equals the radius.
                    Vertices[index++] = new VertexPositionNormalTexture(new Vector3(x, y, z), new Vector3(x, y, z), new Vector2((float)j / stacks, (float)i / slices));
                }
            }

            // Indices are shorts, so (resolution + 1)² − 1 must stay at most 32767, which holds up
            // to resolution 180.
            Indices = new short[stacks * slices * 6];

            // Generate the group of quads for the sphere
            index = 0;
            int verticesPerStack = stacks + 1;
            for (int i = 0; i < slices; i++) {
                for (int j = 0; j < stacks; j++) {
                    // At resolution 4, cell (0, 0) yields triangles 0, 5, 1 and 1, 5, 6.
                    Indices[index++] = (short)(i * verticesPerStack + j);
                    Indices[index++] = (short)((i + 1) * verticesPerStack + j);
                    Indices[index++] = (short)(i * verticesPerStack + j + 1);

                    Indices[index++] = (short)(i * verticesPerStack + j + 1);
                    Indices[index++] = (short)((i + 1) * verticesPerStack + j);
                    Indices[index++] = (short)((i + 1) * verticesPerStack + j + 1);
                }
            }
        }
    }
}
