// Stand-in for Unity: Camera (Camera.main, ScreenPointToRay), Screen and Cursor.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        // Looked up on each call, so a destroyed or replaced main camera is never returned.
        public static Camera main
        {
            get
            {
                var go = GameObject.FindWithTag("MainCamera");
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        // Perspective ray from the camera's position through a pixel: (0,0) is the bottom-left corner,
        // the screen centre looks along transform.forward, fieldOfView is vertical.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x / Screen.width * 2f - 1f) * halfHeight * aspect,
                                    (pos.y / Screen.height * 2f - 1f) * halfHeight, 1f);
            return new Ray(transform.position, (transform.rotation * local).normalized);
        }
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
