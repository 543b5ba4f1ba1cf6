// Stand-in for UnityEngine.GUI, GUILayout, GUILayoutUtility, GUIStyle, GUISkin, GUILayoutOption: nothing drawn, no button pressed (OnGUI never runs).
namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();

        public static Color contentColor { get; set; } = Color.white;

        public static void DragWindow(Rect position)
        {
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => new Rect(0f, 0f, 1f, 1f);
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) => false;

        public static string TextField(string text, params GUILayoutOption[] options) => text;

        /// <summary>
        /// func is never called and the rect comes back unchanged, while Unity calls func to lay
        /// out the window and returns its new rect.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }
    }
}
