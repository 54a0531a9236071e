/*
 * Drawing helpers: outlined text, triangle geometry gathered from model meshes into shared vertex
 * and triangle lists, and a ray test against a single triangle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public static class DrawingTools
    {
        /// <summary>
        /// Draws the text in outlineColor moved by outline pixels in eight directions, then in
        /// color on top; the caller has begun the batch.
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, int outline)
        {
            // Nine offsets minus the centre gives eight copies; with outline 2 they sit at (-2,-2)
            // through (2,2), then the main text is drawn on top.
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x != 0 || y != 0)
                        spriteBatch.DrawString(font, text, position + new Vector2(x, y) * outline, outlineColor);
                }
            }

            spriteBatch.DrawString(font, text, position, color);
        }

        /// <summary>
        /// Appends the mesh's vertices, moved by transform, and its triangles to the lists.
        /// </summary>
        public static void ExtractModelMeshData(ModelMesh mesh, ref Matrix transform, List<Vector3> vertices, List<TriangleVertexIndices> indices, bool includeNoncoll)
        {
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
                // Finds the first Position element; its Offset gives where the position sits
                // inside each vertex.
                VertexElement position = Array.Find(declaration.GetVertexElements(), e => e.VertexElementUsage == VertexElementUsage.Position);
                Vector3[] positions = new Vector3[part.NumVertices];
                // The start byte is the part's first vertex times the stride plus the element
                // offset, and the stride skips the other fields. With stride 32, VertexOffset 10
                // and offset 0, reading starts at byte 320.
                part.VertexBuffer.GetData(part.VertexOffset * declaration.VertexStride + position.Offset, positions, 0, part.NumVertices, declaration.VertexStride);
                // The list is shared across parts and calls, so this part's indices are shifted by
                // the vertex count already present.
                int first = vertices.Count;
                foreach (Vector3 p in positions)
                    vertices.Add(Vector3.Transform(p, transform));

                // Each primitive is read as three indices, so the part is treated as a triangle
                // list.
                int count = part.PrimitiveCount * 3;
                int[] data = new int[count];
                // The buffer offset is in bytes: StartIndex times 2 for 16-bit indices, or times 4
                // below for 32-bit ones.
                if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                {
                    ushort[] shorts = new ushort[count];
                    part.IndexBuffer.GetData(part.StartIndex * 2, shorts, 0, count);
                    // Widens the 16-bit indices into the int array so both cases share one loop.
                    Array.Copy(shorts, data, count);
                }
                else
                    part.IndexBuffer.GetData(part.StartIndex * 4, data, 0, count);

                // Each triple becomes one triangle over the list's vertices; with first = 100,
                // indices (0,1,2) become (100,101,102).
                for (int i = 0; i < count; i += 3)
                    indices.Add(new TriangleVertexIndices(first + data[i], first + data[i + 1], first + data[i + 2]));
            }
        }
    }

    /// <summary>
    /// Three positions in a vertex list that form one triangle.
    /// </summary>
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
            Vector3 edge1 = B - A;
            Vector3 edge2 = C - A;
            Vector3 p = Vector3.Cross(ray.Direction, edge2);
            float det = Vector3.Dot(edge1, p);
            // A determinant near zero means the ray runs parallel to the triangle's plane.
            if (Math.Abs(det) < 1e-12f)
                return null;
            Vector3 s = ray.Position - A;
            // u and v are the hit's barycentric weights along edge1 and edge2; the hit is inside
            // only if both are at least 0 and their sum is at most 1, edges included.
            float u = Vector3.Dot(s, p) / det;
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(ray.Direction, q) / det;
            // t is measured in lengths of ray.Direction, so it equals distance only for a unit
            // direction; a negative t means the hit lies behind the ray's start.
            float t = Vector3.Dot(edge2, q) / det;
            if (u < 0 || v < 0 || u + v > 1 || t < 0)
                return null;
            return t;
        }
    }
}
