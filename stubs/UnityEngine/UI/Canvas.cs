// Stand-in for UnityEngine.Canvas and RectTransformUtility (UIModule).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Without a camera (overlay canvas) world x/y are the screen position.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            var screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        /// <summary>
        /// The point on the rect's plane under screenPoint, in the rect's local space. With a
        /// camera, the plane's screen mapping is taken from the projections of the rect's origin and
        /// its right and up directions; false when those are degenerate.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var origin = rect.position;
            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, origin.z);
            }
            else
            {
                var p0 = WorldToScreenPoint(cam, origin);
                var ex = WorldToScreenPoint(cam, origin + rect.right) - p0;
                var ey = WorldToScreenPoint(cam, origin + rect.up) - p0;
                var d = screenPoint - p0;
                var det = ex.x * ey.y - ex.y * ey.x;
                if (Mathf.Approximately(det, 0f))
                    return false;
                var a = (d.x * ey.y - d.y * ey.x) / det;
                var b = (ex.x * d.y - ex.y * d.x) / det;
                world = origin + rect.right * a + rect.up * b;
            }

            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
