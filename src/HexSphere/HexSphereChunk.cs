/*
 * Builds the mesh for one spatial group of tiles, with one submesh per biome slot taken from the
 * owning HexSphere. Each live tile adds a flat top fan, plus side walls along edges where the
 * neighbor is lower or missing. RebuildMesh does work only while IsDirty is set. Each rebuild
 * swaps in a new mesh and destroys the previous one.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HexSphereChunk : MonoBehaviour
    {
        public Mesh Mesh => meshFilter.sharedMesh;
        public IReadOnlyList<Tiles.HexTile> Tiles => tiles.AsReadOnly();
        /// <summary>
        /// Starts true, so the first RebuildMesh builds geometry.
        /// </summary>
        public bool IsDirty { get; set; } = true;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private readonly List<Tiles.HexTile> tiles = new();
        private HexSphere hexSphere;

        public void Initialize(HexSphere hexSphere, Material[] materials)
        {
            this.hexSphere = hexSphere;
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            // Array order must match the submesh indices that GetBiomeIndex returns.
            meshRenderer.sharedMaterials = materials;
        }

        public void AddTile(Tiles.HexTile tile)
        {
            tiles.Add(tile);
            IsDirty = true;
        }

        public void RebuildMesh()
        {
            if (!IsDirty)
                return;

            if (tiles.Count == 0)
            {
                meshFilter.sharedMesh = null;
                return;
            }

            var usedBiomes = hexSphere.GetUsedBiomes();

            // Create vertex lists
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();

            // Create submesh triangle lists for each biome
            List<int>[] submeshTriangles = new List<int>[usedBiomes.Count];
            for (int i = 0; i < usedBiomes.Count; i++)
            {
                submeshTriangles[i] = new List<int>();
            }

            // Process tiles and assign to correct submesh
            foreach (var tile in tiles)
            {
                if (tile.IsDestroyed)
                    continue;

                int biomeIndex = hexSphere.GetBiomeIndex(tile.Data.Biome);
                if (biomeIndex >= 0 && biomeIndex < submeshTriangles.Length)
                {
                    AddTileGeometry(tile, verts, uvs, normals, submeshTriangles[biomeIndex]);
                }
            }

            // Create and configure mesh
            Mesh mesh = new Mesh
            {
                name = "Chunk_" + name,
                indexFormat = verts.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16
            };

            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetNormals(normals);

            mesh.subMeshCount = usedBiomes.Count;
            for (int i = 0; i < usedBiomes.Count; i++)
            {
                mesh.SetTriangles(submeshTriangles[i], i);
            }

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            // Destroying the replaced mesh stops meshes piling up; any collider still pointing at
            // it must be given the new Mesh.
            if (meshFilter.sharedMesh)
                Destroy(meshFilter.sharedMesh);
            meshFilter.sharedMesh = mesh;
            IsDirty = false;
        }

        private void AddTileGeometry(Tiles.HexTile tile, List<Vector3> verts, List<Vector2> uvs, List<Vector3> normals, List<int> tris)
        {
            // One top triangle per corner: a hexagon adds 7 vertices and 6 triangles, and a
            // pentagon adds 6 vertices and 5 triangles.
            int triangleCount = tile.Data.CornerVertices.Count;

            // Planar UVs from world X and Z scaled by 0.1, so one texture repeat spans 10 units.
            Vector2 GetUV(Vector3 worldPos) => new Vector2(worldPos.x, worldPos.z) * 0.1f;

            // --- Top Face ---
            Vector3 topNormal = tile.Data.CenterPosition.normalized;
            // Surface radius is the base distance of the center plus the tile's Height; corners
            // are pushed out to that same radius.
            float height = tile.Data.CenterPosition.magnitude + tile.Data.Height;
            Vector3 centerPoint = topNormal * height;

            int centerIndex = verts.Count;
            verts.Add(centerPoint);
            uvs.Add(GetUV(centerPoint));
            normals.Add(topNormal);

            for (int i = 0; i < triangleCount; i++)
            {
                Vector3 corner = tile.Data.CornerVertices[i].normalized;
                verts.Add(corner * height);
                uvs.Add(GetUV(corner * height));
                normals.Add(topNormal);
            }

            for (int i = 0; i < triangleCount; i++)
            {
                int current = centerIndex + 1 + i;
                // Wraps the last corner back to the first: with 6 corners, i = 5 pairs with
                // centerIndex + 1.
                int next = centerIndex + 1 + (i + 1) % triangleCount;

                tris.Add(centerIndex);
                tris.Add(current);
                tris.Add(next);
            }

            // --- Side Walls ---
            for (int i = 0; i < triangleCount; i++)
            {
                int next = (i + 1) % triangleCount;

                Vector3 c1Dir = tile.Data.CornerVertices[i].normalized;
                Vector3 c2Dir = tile.Data.CornerVertices[next].normalized;

                var neighbor = FindNeighborSharingEdge(tile, c1Dir, c2Dir);
                // Only the higher side of an edge builds a wall, so edges between tiles of equal
                // height get none. A wall drops from this tile's top down to the neighbor's
                // surface, or to the base radius when no neighbor shares the edge.
                if (neighbor == null || neighbor.Data.Height < tile.Data.Height)
                {
                    float neighborHeight = neighbor != null ? neighbor.Data.Height : 0f;
                    float neighborRadius = tile.Data.CenterPosition.magnitude + neighborHeight;

                    Vector3 c1Top = c1Dir * height;
                    Vector3 c2Top = c2Dir * height;
                    Vector3 c1Bot = c1Dir * neighborRadius;
                    Vector3 c2Bot = c2Dir * neighborRadius;

                    // Normal comes from the top edge crossed with the downward edge, to match the
                    // 0-2-1 and 0-3-2 triangle winding below.
                    Vector3 wallNormal = Vector3.Cross(c2Top - c1Top, c1Bot - c1Top).normalized;
                    int sideBase = verts.Count;

                    verts.Add(c1Top); uvs.Add(GetUV(c1Top)); normals.Add(wallNormal);
                    verts.Add(c2Top); uvs.Add(GetUV(c2Top)); normals.Add(wallNormal);
                    verts.Add(c2Bot); uvs.Add(GetUV(c2Bot)); normals.Add(wallNormal);
                    verts.Add(c1Bot); uvs.Add(GetUV(c1Bot)); normals.Add(wallNormal);

                    tris.Add(sideBase + 0);
                    tris.Add(sideBase + 2);
                    tris.Add(sideBase + 1);

                    tris.Add(sideBase + 0);
                    tris.Add(sideBase + 3);
                    tris.Add(sideBase + 2);
                }
            }
        }

        /// <summary>
        /// Returns the first neighbor that has corners within 0.01 of both edge directions, or null
        /// if none does. Directions are normalized, so height differences do not affect the match.
        /// </summary>
        private Tiles.HexTile FindNeighborSharingEdge(Tiles.HexTile tile, Vector3 c1Dir, Vector3 c2Dir)
        {
            const float threshold = 0.01f;

            foreach (var neighbor in tile.Neighbors)
            {
                bool shares1 = false, shares2 = false;
                foreach (var v in neighbor.Data.CornerVertices)
                {
                    var dir = v.normalized;
                    if (Vector3.Distance(dir, c1Dir) < threshold)
                        shares1 = true;
                    if (Vector3.Distance(dir, c2Dir) < threshold)
                        shares2 = true;
                }

                if (shares1 && shares2)
                    return neighbor;
            }
            return null;
        }
    }
}
