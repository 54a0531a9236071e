using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public static class DrawingTools
    {
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, int outline)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appends the mesh's vertices, moved by transform, and its triangles to the lists.
        /// </summary>
        public static void ExtractModelMeshData(ModelMesh mesh, ref Matrix transform, List<Vector3> vertices, List<TriangleVertexIndices> indices, bool includeNoncoll)
        {
            throw new NotImplementedException();
        }
    }

    public struct TriangleVertexIndices
    {
        public int A;
        public int B;
        public int C;

        public TriangleVertexIndices(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
        }
    }

    public struct Triangle3D
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;

        public Triangle3D(Vector3 a, Vector3 b, Vector3 c)
        {
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// Distance along the ray to the triangle, or null when the ray misses it.
        /// </summary>
        public float? Intersects(Ray ray)
        {
            throw new NotImplementedException();
        }
    }
}
