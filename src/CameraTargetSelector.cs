/*
 * Makes the planet that owns a chosen camera-target transform the selected planet.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class CameraTargetSelector : MonoBehaviour
    {
        private void OnSelectCameraTarget(Transform transform)
        {
            // Returns null when the transform is not under a planet, which clears the selection.
            var planet = transform.GetComponentInParent<NetworkPlanet>();
            InteractionManager.Instance.SelectedPlanet = planet;
        }
    }
}
