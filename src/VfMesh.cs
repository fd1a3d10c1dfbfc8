using System.Collections.Generic;
using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// Procedural meshes for a game with no model assets. Each shape is built once and shared.
    /// </summary>
    public static class VfMesh
    {
        private static Mesh _octahedron;
        private static Mesh _shard;
        private static readonly Dictionary<string, Mesh> _rings = new Dictionary<string, Mesh>();

        public static Mesh Octahedron()
        {
            if (_octahedron == null) _octahedron = Bipyramid("Octahedron", 4, 0.5f, 0.5f, 0.5f);
            return _octahedron;
        }

        /// <summary>
        /// A tall, uneven crystal: a five-sided double pyramid whose top spike is longer than its base.
        /// </summary>
        public static Mesh Shard()
        {
            if (_shard == null) _shard = Bipyramid("Shard", 5, 0.42f, 0.62f, 0.38f);
            return _shard;
        }

        /// <summary>
        /// A flat ring on the XZ plane between the inner and outer radius.
        /// </summary>
        public static Mesh Ring(int segments, float inner, float outer)
        {
            string key = segments + "/" + inner + "/" + outer;
            Mesh mesh;
            if (_rings.TryGetValue(key, out mesh)) return mesh;
            var verts = new Vector3[segments * 2];
            var tris = new int[segments * 6];
            for (int i = 0; i < segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments;
                verts[i * 2] = new Vector3(Mathf.Cos(a) * inner, 0f, Mathf.Sin(a) * inner);
                verts[i * 2 + 1] = new Vector3(Mathf.Cos(a) * outer, 0f, Mathf.Sin(a) * outer);
                int n = (i + 1) % segments;
                // Wound so that the face points up, towards the camera.
                tris[i * 6] = i * 2; tris[i * 6 + 1] = n * 2; tris[i * 6 + 2] = i * 2 + 1;
                tris[i * 6 + 3] = n * 2; tris[i * 6 + 4] = n * 2 + 1; tris[i * 6 + 5] = i * 2 + 1;
            }
            mesh = Build("Ring", verts, tris);
            _rings[key] = mesh;
            return mesh;
        }

        // A double pyramid: `sides` points around the middle, one apex above and one below.
        private static Mesh Bipyramid(string name, int sides, float radius, float top, float bottom)
        {
            var verts = new Vector3[sides + 2];
            var tris = new int[sides * 6];
            verts[sides] = new Vector3(0f, top, 0f);
            verts[sides + 1] = new Vector3(0f, -bottom, 0f);
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                verts[i] = new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
                int n = (i + 1) % sides;
                tris[i * 6] = sides; tris[i * 6 + 1] = n; tris[i * 6 + 2] = i;
                tris[i * 6 + 3] = sides + 1; tris[i * 6 + 4] = i; tris[i * 6 + 5] = n;
            }
            return Build(name, verts, tris);
        }

        private static Mesh Build(string name, Vector3[] verts, int[] tris)
        {
            var mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = verts;
            mesh.triangles = tris;
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
