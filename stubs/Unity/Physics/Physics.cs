// Stand-in for Unity: Collider, MeshCollider, RaycastHit and Physics (raycasts against mesh colliders, Simulate).
namespace UnityEngine
{
    public class Collider : Component
    {
        // Replaces hit when this collider has a hit nearer than hit.distance; dir is a unit vector.
        internal virtual bool Raycast(Vector3 origin, Vector3 dir, ref RaycastHit hit) => false;
    }

    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        // Möller–Trumbore, both faces, in mesh space (the local direction is the image of the unit world
        // direction, so the ray parameter stays a world distance); a parallel ray gives NaN and is skipped.
        internal override bool Raycast(Vector3 origin, Vector3 dir, ref RaycastHit hit)
        {
            if (sharedMesh == null) return false;
            Transform tr = transform;
            Vector3 o = tr.InverseTransformPoint(origin), d = tr.InverseTransformPoint(origin + dir) - o;
            var v = sharedMesh.verts;
            float nearest = hit.distance;
            bool found = false;
            foreach (var t in sharedMesh.subMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                    Vector3 p = Vector3.Cross(d, e2), s = o - a, q = Vector3.Cross(s, e1);
                    float det = Vector3.Dot(e1, p);
                    if (det <= 0f) continue; // back faces are not hit, as Unity's queries default to
                    float inv = 1f / det, u = Vector3.Dot(s, p) * inv, w = Vector3.Dot(d, q) * inv;
                    float dist = Vector3.Dot(e2, q) * inv;
                    if (u < 0f || w < 0f || u + w > 1f || !(dist >= 0f && dist < nearest)) continue;
                    nearest = dist;
                    found = true;
                }
            }
            if (!found) return false;
            hit = new RaycastHit { point = origin + dir * nearest, distance = nearest, collider = this };
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);

        // Nearest hit on a collider of an active scene object whose layer is in layerMask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            bool any = false;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                any |= (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(origin, direction.normalized, ref hitInfo);
            if (!any) hitInfo = default;
            return any;
        }

        // One step for every active scene Rigidbody: forces, gravity, velocity; no collisions.
        public static void Simulate(float step)
        {
            foreach (var body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) body.Integrate(step);
        }
    }
}
