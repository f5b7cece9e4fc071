// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Camera projection for a fixed 1920x1080 screen; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>
    /// Unity's Camera.aspect can be set, but here it is always derived from the fixed screen size
    /// and rect. There is also no far clip plane or projection matrix, so these conversions use
    /// only the transform, fieldOfView or orthographicSize, aspect and nearClipPlane.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        // The viewport rect's own width over height, in pixels, as Unity keeps it by default.
        public float aspect => Screen.width * rect.width / (Screen.height * Mathf.Max(1e-6f, rect.height));
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public static Camera main => Engine.Find(typeof(Camera), FindObjectsInactive.Exclude).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Engine.Find(typeof(Camera), FindObjectsInactive.Exclude).Cast<Camera>().Where(c => c.enabled).ToArray();

        // Half extents of the view at one unit of depth (perspective) or in world units (orthographic).
        private Vector2 HalfExtent(float depth)
        {
            float halfHeight = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            Vector2 half = HalfExtent(local.z);
            if (half.y == 0f) half = new Vector2(1e-6f, 1e-6f);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector2 half = HalfExtent(viewport.z);
            Vector3 local = new Vector3((viewport.x - 0.5f) * 2f * half.x, (viewport.y - 0.5f) * 2f * half.y, viewport.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            Vector3 near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            return new Ray(near, (near - transform.position).normalized);
        }
    }
}
