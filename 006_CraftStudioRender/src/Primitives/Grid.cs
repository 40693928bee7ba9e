/*
 * Builds the vertex pairs of a flat square grid on the XZ plane, each with an upward normal. The
 * first half of the array holds the lines parallel to Z and the second half the lines parallel to
 * X.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudio.Render.Primitives
{
    public class Grid : Primitive
    {
        public Grid(float fSize, int _iLines)
        {
            // Example: a size of 10 with 2 lines gives three lines each way, at −5, 0 and 5, for
            // 12 vertices.
            Vertices = new VertexPositionNormalTexture[(_iLines + 1) * 2 * 2];
            for (int i = 0; i < _iLines + 1; i++)
            {
                Vertices[i * 2] = new VertexPositionNormalTexture(new Vector3(-fSize / 2 + i * fSize / _iLines, 0, -fSize / 2), Vector3.UnitY, Vector2.Zero);
                Vertices[i * 2 + 1] = new VertexPositionNormalTexture(new Vector3(-fSize / 2 + i * fSize / _iLines, 0, fSize / 2), Vector3.UnitY, Vector2.Zero);
                Vertices[(_iLines + 1) * 2 + i * 2] = new VertexPositionNormalTexture(new Vector3(-fSize / 2, 0, -fSize / 2 + i * fSize / _iLines), Vector3.UnitY, Vector2.Zero);
                Vertices[(_iLines + 1) * 2 + i * 2 + 1] = new VertexPositionNormalTexture(new Vector3(fSize / 2, 0, -fSize / 2 + i * fSize / _iLines), Vector3.UnitY, Vector2.Zero);
            }
        }
    }
}
