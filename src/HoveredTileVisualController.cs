/*
 * Draws a translucent ring outline over the tile under the cursor on the selected planet. Each
 * frame, Update moves the child marker to the planet's position, rotation and scale, then asks
 * InteractionManager for the hovered tile. The mesh is rebuilt only when that tile changes, and
 * the marker is hidden when there is no planet or no tile. The mesh is built in planet-local space
 * by scaling normalized corner directions to radii above the surface.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenleVia.PlanetFactory
{
    public class HoveredTileVisualController : MonoBehaviour
    {
        /// <summary>
        /// Lifts the ring's base this far above the tile surface.
        /// </summary>
        [SerializeField] private float elevationOffset = 0.02f;
        /// <summary>
        /// The fraction of the way each inner corner moves toward the tile center; 0.05 puts the
        /// inner edge 5% of the way in.
        /// </summary>
        [SerializeField] private float borderThickness = 0.05f;
        /// <summary>
        /// Radial height of the ring, from its base to its top.
        /// </summary>
        [SerializeField] private float extrusionHeight = 0.03f;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private Mesh markerMesh;
        /// <summary>
        /// Used only to skip rebuilds while the same tile stays hovered.
        /// </summary>
        private HexTile currentTile;

        /// <summary>
        /// Reused across rebuilds to avoid reallocating; cleared at the start of each one.
        /// </summary>
        private readonly List<Vector3> vertices = new();
        private readonly List<int> triangles = new();

        private void Awake()
        {
            // Created in Awake so that meshRenderer exists before the first Update.
            CreateMarkerMesh();
        }

        void Update()
        {
            // Get the currently selected planet from the InteractionManager
            NetworkPlanet selectedPlanet = InteractionManager.Instance.SelectedPlanet;
            if (selectedPlanet == null)
            {
                // Also clears currentTile, so hovering the same tile again triggers a rebuild.
                OnTileUnhovered();
                return;
            }

            // The marker mesh GameObject is a child of this transform.
            // We need to set its position and rotation to match the planet's exactly.
            // We can't just copy our own transform; we must manually apply the planet's transform.
            meshRenderer.transform.SetPositionAndRotation(
                selectedPlanet.transform.position, selectedPlanet.transform.rotation);
            // Ensure local scale is also set, in case the marker mesh is not the same scale as the planet.
            meshRenderer.transform.localScale = selectedPlanet.transform.localScale;

            if (InteractionManager.Instance.GetHoveredTile(selectedPlanet.HexSphere, out HexTile tile))
            {
                // The rebuild runs only when the tile changes; the mesh stays valid while hover is
                // steady.
                if (tile != currentTile)
                {
                    OnTileHovered(tile);
                }
            }
            else
            {
                OnTileUnhovered();
            }
        }

        private void OnTileHovered(HexTile tile)
        {
            // A destroyed or null tile is ignored, leaving currentTile and the marker's visibility
            // unchanged.
            if (tile == null || tile.IsDestroyed)
                return;

            currentTile = tile;
            meshRenderer.gameObject.SetActive(true);
            UpdateMarkerMesh(tile);
        }

        private void OnTileUnhovered()
        {
            currentTile = null;
            meshRenderer.gameObject.SetActive(false);
        }

        private void UpdateMarkerMesh(HexTile tile)
        {
            if (tile == null || tile.Data == null)
                return;

            vertices.Clear();
            triangles.Clear();

            float tileHeightOffset = tile.Data.Height;
            // For example, radius 10, tile height 0.5 and the default offsets give a base at 10.52
            // and a top at 10.55.
            float baseHeight = InteractionManager.Instance.SelectedPlanet.HexSphere.Radius + tileHeightOffset + elevationOffset;
            float topHeight = baseHeight + extrusionHeight;

            int cornerCount = tile.Data.CornerVertices.Count;
            // Corners and center are normalized and then rescaled, so every ring vertex lies on a
            // sphere around the planet origin.
            var center = tile.Data.CenterPosition.normalized;

            List<Vector3> basePos = new();
            List<Vector3> topPos = new();
            List<Vector3> inBasePos = new();
            List<Vector3> inTopPos = new();

            for (int i = 0; i < cornerCount; i++)
            {
                var corner = tile.Data.CornerVertices[i].normalized;

                basePos.Add(corner * baseHeight);
                topPos.Add(corner * topHeight);

                // Renormalizing after the Lerp keeps the inner corner on the sphere instead of
                // dropping below it.
                var inCorner = Vector3.Lerp(corner, center, borderThickness).normalized;

                inBasePos.Add(inCorner * baseHeight);
                inTopPos.Add(inCorner * topHeight);
            }

            // Sides
            for (int i = 0; i < cornerCount; i++)
            {
                // Wraps the last corner to the first; with 6 corners, i = 5 pairs with corner 0.
                int next = (i + 1) % cornerCount;

                // Each face gets its own four vertices, so RecalculateNormals gives hard edges.
                // Six corners give 72 vertices and 108 indices.
                int baseIndex = vertices.Count;

                // Top
                vertices.Add(inTopPos[i]);
                vertices.Add(inTopPos[next]);
                vertices.Add(topPos[i]);
                vertices.Add(topPos[next]);

                // The two triangles of the top quad between the inner and outer rings; the winding
                // order decides which side faces out.
                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 1);
                triangles.Add(baseIndex + 3);

                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 3);
                triangles.Add(baseIndex + 2);

                // Outer side
                baseIndex = vertices.Count;

                vertices.Add(basePos[i]);
                vertices.Add(basePos[next]);
                vertices.Add(topPos[i]);
                vertices.Add(topPos[next]);

                // Outer wall, from the base ring up to the top ring.
                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex + 3);

                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 3);
                triangles.Add(baseIndex + 1);

                // Inner side
                baseIndex = vertices.Count;

                vertices.Add(inBasePos[i]);
                vertices.Add(inBasePos[next]);
                vertices.Add(inTopPos[i]);
                vertices.Add(inTopPos[next]);

                // The inner wall is wound opposite to the outer wall, so it faces toward the tile
                // center.
                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 3);
                triangles.Add(baseIndex + 2);

                triangles.Add(baseIndex);
                triangles.Add(baseIndex + 1);
                triangles.Add(baseIndex + 3);
            }

            // Cleared first so that old triangle indices never refer to vertices that are being
            // replaced.
            markerMesh.Clear();
            markerMesh.SetVertices(vertices);
            markerMesh.SetTriangles(triangles, 0);
            markerMesh.RecalculateNormals();
        }

        private void CreateMarkerMesh()
        {
            GameObject meshObject = new GameObject("HoveredTileMarker");
            meshObject.transform.SetParent(transform);
            meshFilter = meshObject.AddComponent<MeshFilter>();
            meshRenderer = meshObject.AddComponent<MeshRenderer>();

            // Assign a material
            meshRenderer.material = new Material(Shader.Find("Sprites/Default"));
            // Cyan at 50% alpha.
            meshRenderer.material.color = new Color(0f, 1f, 1f, 0.5f);

            markerMesh = new Mesh { name = "HoveredTileMarker" };
            // Tells Unity the mesh will be rewritten often.
            markerMesh.MarkDynamic();
            meshFilter.mesh = markerMesh;
        }
    }
}
