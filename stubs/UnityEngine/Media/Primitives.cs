// Stand-in for the Unity engine (UnityEngine): the meshes and default material that GameObject.CreatePrimitive gives its primitives.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Primitives
    {
        [ModuleInitializer]
        internal static void Register() => GameObject.PrimitiveCreated += Build;

        private static void Build(GameObject go, PrimitiveType type)
        {
            // Only Sphere and Quad get geometry. Every other primitive gets an empty mesh, where
            // Unity gives each its shape.
            var mesh = type switch
            {
                PrimitiveType.Sphere => Sphere(),
                PrimitiveType.Quad => Quad(),
                _ => new Mesh(),
            };
            mesh.name = type.ToString();
            var filter = go.GetComponent<MeshFilter>();
            if (filter != null)
            {
                filter.sharedMesh = mesh;
            }
            var renderer = go.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            }
            var meshCollider = go.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                meshCollider.sharedMesh = mesh;
            }
        }

        // Radius 0.5 around the origin.
        private static Mesh Sphere()
        {
            const int rings = 16, segments = 24;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                float polar = Mathf.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    float azimuth = 2f * Mathf.PI * s / segments;
                    vertices.Add(0.5f * new Vector3(Mathf.Sin(polar) * Mathf.Cos(azimuth), Mathf.Cos(polar), Mathf.Sin(polar) * Mathf.Sin(azimuth)));
                }
            }
            for (int r = 0; r < rings; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    int a = r * (segments + 1) + s, b = a + segments + 1;
                    triangles.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                }
            }
            var mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // 1 x 1 in the XY plane, facing -Z.
        private static Mesh Quad()
        {
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
