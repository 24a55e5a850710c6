// Transform helpers: the visual centre of an object.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    public static class TransformUtils
    {
        // Centre of the object's renderer bounds, or its position when it has no renderer.
        public static Vector3 GetObjectCenter(Transform t)
        {
            var renderer = t.GetComponent<Renderer>();
            return renderer != null ? renderer.bounds.center : t.position;
        }
    }
}
