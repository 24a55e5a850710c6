// Stand-in for Unity: Mesh (vertices, normals, uvs, submesh triangles, bounds, smooth normals) and IndexFormat.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Keeps mesh data in managed lists without Unity's checks: indexFormat is stored but never
    /// limits the vertex count, and SetTriangles accepts out-of-range indices that Unity rejects,
    /// which fail only when a later raycast or normal pass reads them.
    /// </summary>
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal readonly List<Vector3> verts = new List<Vector3>();
        internal readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        private Vector3[] norms = new Vector3[0];
        private Vector2[] uv0 = new Vector2[0];

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public Vector3[] vertices => verts.ToArray();

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public void SetVertices(IList<Vector3> inVertices)
        {
            verts.Clear();
            verts.AddRange(inVertices);
        }

        public void SetNormals(IList<Vector3> inNormals) => norms = new List<Vector3>(inNormals).ToArray();
        public void SetUVs(int channel, IList<Vector2> inUVs) // only channel 0 is kept
        {
            if (channel == 0) uv0 = new List<Vector2>(inUVs).ToArray();
        }

        public void SetTriangles(IList<int> inTriangles, int submesh, bool calculateBounds = true)
        {
            subMeshes[submesh] = new List<int>(inTriangles).ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds() => bounds = verts.Count == 0 ? default : Enclose(verts);

        // Each vertex gets the sum of its triangles' cross products (length = twice the area), normalized.
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Count];
            foreach (var t in subMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 n = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    sum[t[i]] += n;
                    sum[t[i + 1]] += n;
                    sum[t[i + 2]] += n;
                }
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        public void Clear()
        {
            verts.Clear();
            norms = new Vector3[0];
            uv0 = new Vector2[0];
            for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = new int[0];
            bounds = default;
        }

        public void MarkDynamic() { }

        // World-space box around the mesh's vertices placed by t (an empty box at t without vertices).
        internal static Bounds WorldBounds(Mesh mesh, Transform t)
        {
            if (mesh == null || mesh.verts.Count == 0) return new Bounds(t.position, Vector3.zero);
            // As Unity: the mesh's local box, its eight corners carried into world space.
            Bounds local = mesh.bounds;
            var corners = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                corners.Add(t.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
            return Enclose(corners);
        }

        private static Bounds Enclose(List<Vector3> points)
        {
            Vector3 min = points[0], max = points[0];
            foreach (var p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
