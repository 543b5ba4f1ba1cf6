// Stand-in for UnityEngine.Camera: orthographic projection math on the transform, nothing rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // As Unity: the first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        // Viewport: (0,0) bottom-left, (1,1) top-right; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float height = orthographicSize * 2f;
            float width = height * pixelWidth / pixelHeight;
            return new Vector3(local.x / width + 0.5f, local.y / height + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
