// Build mode's client side: the hovered tile, the rotation and a ghost preview of the selected structure.
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Holds the hovered tile, the rotation index and the ghost for one BuildMode owner. Input
    /// callbacks forward to the owner's PlaceCurrent and RemoveAt.
    /// </summary>
    public class HexPlacementSystem
    {
        private readonly BuildMode owner;
        private readonly Material ghostMaterial;
        private readonly Material invalidMaterial;

        private NetworkTileContentBase selectedPrefab;
        /// <summary>
        /// Null while nothing is selected or build mode is off. ghostRenderers is filled from this
        /// object and cleared with it.
        /// </summary>
        private GameObject ghost;
        private Renderer[] ghostRenderers;

        public HexTile HoveredTile { get; private set; }
        public int RotationIndex { get; private set; }

        public HexPlacementSystem(BuildMode owner, Material ghostMaterial, Material invalidMaterial)
        {
            this.owner = owner;
            this.ghostMaterial = ghostMaterial;
            this.invalidMaterial = invalidMaterial;
        }

        /// <summary>
        /// The old ghost is always cleared first, so passing null or switching prefabs leaves no
        /// stale ghost.
        /// </summary>
        public void SetSelectedPrefab(NetworkTileContentBase prefab)
        {
            selectedPrefab = prefab;
            ClearGhost();
            // No ghost while build mode is off; OnEnable selects again.
            if (selectedPrefab == null || !owner.enabled)
                return;

            // A local copy only: its network behaviours never run and its NetworkObject is removed
            // so it can never be spawned.
            ghost = Object.Instantiate(selectedPrefab.gameObject);
            ghost.name = selectedPrefab.name + " (Ghost)";
            // Disabling the NetworkBehaviours stops their Unity callbacks on the copy.
            foreach (var behaviour in ghost.GetComponentsInChildren<NetworkBehaviour>())
                behaviour.enabled = false;
            if (ghost.TryGetComponent(out NetworkObject networkObject))
                Object.Destroy(networkObject);

            // Renderers are cached once for material swaps. The first material follows the owner's
            // last validation result. The ghost starts hidden until UpdateHover finds a tile.
            ghostRenderers = ghost.GetComponentsInChildren<Renderer>();
            UpdateGhostMaterial(owner.IsValidPlacement);
            ghost.SetActive(false);
        }

        /// <summary>
        /// HoveredTile is updated even without a ghost, so removal still works with nothing
        /// selected.
        /// </summary>
        public void UpdateHover(HexSphere.HexSphere sphere)
        {
            InteractionManager.Instance.GetHoveredTile(sphere, out HexTile tile);
            HoveredTile = tile;

            // Unity's overloaded null test also counts a destroyed ghost as missing.
            if (!ghost)
                return;

            if (tile == null)
            {
                ghost.SetActive(false);
                return;
            }

            // The index stays within this tile's sides, so the ghost faces where placement will.
            RotationIndex %= tile.Neighbors.Count;
            ghost.SetActive(true);
            Transform t = ghost.transform;
            // worldPositionStays is false, so the local position and scale that follow are in the
            // planet's space. Scaling by the tile radius sizes the model to the tile.
            t.SetParent(tile.Planet.transform, false);
            t.localPosition = tile.LocalPosition;
            t.localScale = Vector3.one * tile.GetRadius();
            t.rotation = GetFacingRotation(tile);
        }

        // Same facing as NetworkTileContentBase.RotateToNeighbor for the current rotation index.
        private Quaternion GetFacingRotation(HexTile tile)
        {
            var neighbors = tile.Neighbors;
            if (neighbors == null || neighbors.Count == 0)
                return tile.WorldRotation;

            // RotationIndex must be below the neighbour count. UpdateHover wraps it before calling
            // here.
            var target = neighbors[RotationIndex];
            // Projecting onto the tangent plane keeps the forward axis flat on the surface with
            // the normal as up. A neighbour lying straight along the normal projects to zero and
            // falls back to the tile's rotation.
            Vector3 toTarget = Vector3.ProjectOnPlane((target.WorldPosition - tile.WorldPosition).normalized, tile.Normal).normalized;
            return toTarget != Vector3.zero ? Quaternion.LookRotation(toTarget, tile.Normal) : tile.WorldRotation;
        }

        public void UpdateGhostMaterial(bool valid)
        {
            if (!ghost)
                return;

            // Assigning sharedMaterial swaps the reference without creating a material instance
            // per renderer.
            var material = valid ? ghostMaterial : invalidMaterial;
            foreach (var ghostRenderer in ghostRenderers)
                ghostRenderer.sharedMaterial = material;
        }

        public void ClearGhost()
        {
            // Destroy takes effect at the end of the frame. The fields are nulled now so later
            // calls already see no ghost.
            if (ghost)
                Object.Destroy(ghost);
            ghost = null;
            ghostRenderers = null;
        }

        /// <summary>
        /// Leaves the ghost in place; only the hover and rotation reset.
        /// </summary>
        public void Clear()
        {
            HoveredTile = null;
            RotationIndex = 0;
        }

        public void OnActionStarted(InputAction.CallbackContext context) { }

        public void OnActionCanceled(InputAction.CallbackContext context) { }

        public void OnActionPerformed(InputAction.CallbackContext context)
        {
            // Other action names are ignored. Primary needs a hovered tile, while Secondary passes
            // it even when null.
            switch (context.action.name)
            {
                case "Action_Primary":
                    if (HoveredTile != null)
                        owner.PlaceCurrent(HoveredTile, RotationIndex);
                    break;
                case "Action_Secondary":
                    owner.RemoveAt(HoveredTile);
                    break;
            }
        }

        public void OnRotate(InputAction.CallbackContext context)
        {
            // Wraps by the hovered tile's side count, or 6 with no tile. Max(1, …) avoids a modulo
            // by zero. Example: index 4 on a pentagon tile gives (4+1)%5 = 0.
            RotationIndex = (RotationIndex + 1) % Mathf.Max(1, HoveredTile?.Neighbors.Count ?? 6);
        }
    }
}
