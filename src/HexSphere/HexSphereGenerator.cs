// Builds the tiles of a Goldberg sphere from a subdivided icosahedron.
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    /// <summary>
    /// vertices and midpointCache are working state of one Generate call, and each call resets
    /// them. After n passes there are 10·4^n+2 vertices and 20·4^n triangles; for n = 1 that is 42
    /// vertices (12 corners plus 30 edge midpoints) and 80 triangles.
    /// </summary>
    public class HexSphereGenerator
    {
        private List<Vector3> vertices;
        private Dictionary<long, int> midpointCache;

        public List<TileData> Generate(int subdivisions, float radius)
        {
            // t is the golden ratio. The cyclic points (±1, ±t, 0) are the icosahedron's 12
            // corners, normalized onto the unit sphere.
            float t = (1f + Mathf.Sqrt(5f)) / 2f;
            vertices = new List<Vector3>
            {
                new(-1, t, 0), new(1, t, 0), new(-1, -t, 0), new(1, -t, 0),
                new(0, -1, t), new(0, 1, t), new(0, -1, -t), new(0, 1, -t),
                new(t, 0, -1), new(t, 0, 1), new(-t, 0, -1), new(-t, 0, 1)
            };
            for (int i = 0; i < vertices.Count; i++)
                vertices[i] = vertices[i].normalized;

            // The 20 triangles of the icosahedron, as vertex indices.
            var faces = new List<int[]>
            {
                new[] { 0, 11, 5 }, new[] { 0, 5, 1 }, new[] { 0, 1, 7 }, new[] { 0, 7, 10 }, new[] { 0, 10, 11 },
                new[] { 1, 5, 9 }, new[] { 5, 11, 4 }, new[] { 11, 10, 2 }, new[] { 10, 7, 6 }, new[] { 7, 1, 8 },
                new[] { 3, 9, 4 }, new[] { 3, 4, 2 }, new[] { 3, 2, 6 }, new[] { 3, 6, 8 }, new[] { 3, 8, 9 },
                new[] { 4, 9, 5 }, new[] { 2, 4, 11 }, new[] { 6, 2, 10 }, new[] { 8, 6, 7 }, new[] { 9, 8, 1 }
            };

            // Each pass splits every triangle in four; the cache makes both triangles of an edge
            // share its midpoint vertex.
            for (int s = 0; s < subdivisions; s++)
            {
                // Reset each pass, because its keys name edges of the current pass's triangles
                // only.
                midpointCache = new Dictionary<long, int>();
                var split = new List<int[]>(faces.Count * 4);
                foreach (var f in faces)
                {
                    int ab = Midpoint(f[0], f[1]), bc = Midpoint(f[1], f[2]), ca = Midpoint(f[2], f[0]);
                    split.Add(new[] { f[0], ab, ca });
                    split.Add(new[] { f[1], bc, ab });
                    split.Add(new[] { f[2], ca, bc });
                    split.Add(new[] { ab, bc, ca });
                }
                faces = split;
            }

            // One tile per vertex, and a tile's ID is its vertex index. The 12 original corners
            // touch five triangles and become pentagons; the others touch six and become hexagons.
            var tiles = new List<TileData>(vertices.Count);
            for (int i = 0; i < vertices.Count; i++)
                tiles.Add(new TileData { ID = i, CenterPosition = vertices[i] * radius });

            foreach (var f in faces)
            {
                // Each triangle's centroid, pushed out to the radius, becomes a corner of all
                // three tiles at its vertices.
                Vector3 centroid = ((vertices[f[0]] + vertices[f[1]] + vertices[f[2]]) / 3f).normalized * radius;
                for (int i = 0; i < 3; i++)
                {
                    var tile = tiles[f[i]];
                    tile.CornerVertices.Add(centroid);
                    // Each edge lies in two triangles, so the Contains checks keep each neighbour
                    // once. A pentagon ends with 5 neighbours, a hexagon with 6.
                    int other = f[(i + 1) % 3];
                    if (!tile.NeighbourIds.Contains(other))
                        tile.NeighbourIds.Add(other);
                    other = f[(i + 2) % 3];
                    if (!tile.NeighbourIds.Contains(other))
                        tile.NeighbourIds.Add(other);
                }
            }

            foreach (var tile in tiles)
            {
                // Sorted by ascending ID, not by angle around the tile.
                tile.NeighbourIds.Sort();
                SortCorners(tile);
            }

            return tiles;
        }

        private int Midpoint(int a, int b)
        {
            // The smaller index goes in the high 32 bits, so (a, b) and (b, a) share one key. For
            // example, (5, 3) and (3, 5) both give (3 << 32) | 5.
            long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
            if (!midpointCache.TryGetValue(key, out int index))
            {
                index = vertices.Count;
                // The midpoint is normalized back onto the unit sphere before it is stored.
                vertices.Add(((vertices[a] + vertices[b]) * 0.5f).normalized);
                midpointCache.Add(key, index);
            }
            return index;
        }

        // Orders corners by increasing angle about the outward normal, from the first corner, so
        // a fan (centre, corner i, corner i+1) winds the same way on every tile.
        private static void SortCorners(TileData tile)
        {
            Vector3 normal = tile.CenterPosition.normalized;
            // Taken before sorting. This corner gets angle 0 and therefore stays first.
            Vector3 reference = tile.CornerVertices[0] - tile.CenterPosition;
            tile.CornerVertices.Sort((p, q) => Angle(p).CompareTo(Angle(q)));

            float Angle(Vector3 corner)
            {
                Vector3 dir = corner - tile.CenterPosition;
                // Atan2 of the normal-projected cross product and the dot product gives a signed
                // angle in -π..π. Negative angles map into 0..2π, so -π/2 becomes 3π/2 and sorts
                // last.
                float angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(reference, dir), normal), Vector3.Dot(reference, dir));
                return angle < 0f ? angle + 2f * Mathf.PI : angle;
            }
        }
    }
}
