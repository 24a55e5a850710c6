/*
 * A singleton that casts a ray from the camera through the mouse pointer, tracks the hovered
 * planet and selects a planet on left click. The raycast result is cached per frame: the first
 * GetHit call casts, later calls reuse the hit, and LateUpdate clears it. The hovered tile is
 * cached the same way, so the tile found for the first sphere asked in a frame is returned to
 * later callers, whatever sphere they pass. Hover and unhover events fire only when the hovered
 * planet changes.
 */
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class InteractionManager : MonoBehaviour
    {
        private static InteractionManager _instance;
        /// <summary>
        /// Returns null outside play mode. Otherwise it finds the scene instance the first time it
        /// is needed.
        /// </summary>
        public static InteractionManager Instance
        {
            get
            {
                if (!Application.isPlaying)
                    return null;

                if (_instance == null)
                {
                    _instance = FindFirstObjectByType<InteractionManager>();
                }
                return _instance;
            }
        }

        public event System.Action<NetworkPlanet> OnSelectedPlanetChanged;
        public NetworkPlanet SelectedPlanet
        {
            get => _selectedPlanet;
            set
            {
                // The event fires only on a real change; assigning the current planet again does
                // nothing.
                if (_selectedPlanet != value)
                {
                    _selectedPlanet = value;
                    OnSelectedPlanetChanged?.Invoke(_selectedPlanet);
                }
            }
        }

        public event System.Action<NetworkPlanet> OnPlanetHovered;
        public event System.Action<NetworkPlanet> OnPlanetUnhovered;

        /// <summary>
        /// ~0 includes every layer.
        /// </summary>
        [SerializeField] private LayerMask interactionLayerMask = ~0;

        private HexTile lastHoveredTile;
        private NetworkPlanet lastHoveredPlanet;
        /// <summary>
        /// A miss leaves this null, so each call in a frame with no hit casts again.
        /// </summary>
        private RaycastHit? lastHit;
        private Camera cam;
        private NetworkPlanet _selectedPlanet;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                // A duplicate destroys its whole GameObject, not just the component.
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        void Start()
        {
            if (cam == null)
                cam = Camera.main;
        }

        private void Update()
        {
            NetworkPlanet hoveredPlanet = null;
            if (GetHit(out RaycastHit hit))
            {
                NetworkPlanet planet = hit.collider.GetComponentInParent<NetworkPlanet>();

                if (planet != null)
                {
                    hoveredPlanet = planet;

                    // LMB to select/activate planet
                    if (planet != SelectedPlanet && Mouse.current.leftButton.wasPressedThisFrame)
                    {
                        SelectedPlanet = planet;
                    }
                }
            }

            // For example, moving from planet A to planet B raises OnPlanetUnhovered(A) and then
            // OnPlanetHovered(B) in the same frame.
            if (hoveredPlanet != lastHoveredPlanet)
            {
                // Planet unhovered
                if (lastHoveredPlanet != null)
                    OnPlanetUnhovered?.Invoke(lastHoveredPlanet);
                // Planet hovered
                if (hoveredPlanet != null)
                    OnPlanetHovered?.Invoke(hoveredPlanet);

                lastHoveredPlanet = hoveredPlanet;
            }
        }

        private void LateUpdate()
        {
            // Runs after all Update calls, so the next frame casts again.
            lastHoveredTile = null;
            lastHit = null;
        }

        public bool GetHoveredTile(HexSphere.HexSphere activeSphere, out HexTile tile)
        {
            if (!GetHit(out RaycastHit hit))
            {
                tile = null;
                return false;
            }

            if (lastHoveredTile == null)
                lastHoveredTile = activeSphere.GetClosestTile(hit.point);

            tile = lastHoveredTile;
            return tile != null;
        }

        public bool GetHit(out RaycastHit hit)
        {
            if (lastHit == null)
                lastHit = GetHitPoint();

            if (lastHit == null)
            {
                hit = default;
                return false;
            }

            hit = lastHit.Value;
            return true;
        }

        public void SetCamera(Camera camera)
        {
            cam = camera;
        }

        private RaycastHit? GetHitPoint()
        {
            // Without a camera, every query reports no hit.
            if (cam == null)
                return null;

            Vector2 mousePos = Mouse.current.position.ReadValue();
            // Unlimited distance, filtered only by interactionLayerMask.
            if (Physics.Raycast(cam.ScreenPointToRay(mousePos), out RaycastHit hit, Mathf.Infinity, interactionLayerMask))
            {
                return hit;
            }

            return null;
        }
    }
}
