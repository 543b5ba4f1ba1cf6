// Stand-in keyboard that the host and tests press keys on; legacy Input and the Input System stand-ins read it.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class StandInKeyboard
    {
        // Frames each key stays held from the next frame start on; int.MaxValue while held by Hold.
        private static readonly Dictionary<KeyCode, int> s_Pending = new Dictionary<KeyCode, int>();
        private static HashSet<KeyCode> s_Current = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Previous = new HashSet<KeyCode>();

        // Holds key for that many frames, starting with the next frame.
        public static void Press(KeyCode key, int frames = 1) => s_Pending[key] = System.Math.Max(1, frames);

        public static void Hold(KeyCode key) => s_Pending[key] = int.MaxValue;

        // Releases key from the next frame on.
        public static void Release(KeyCode key) => s_Pending.Remove(key);

        public static bool IsHeld(KeyCode key) => s_Current.Contains(key);
        public static bool WasPressedThisFrame(KeyCode key) => s_Current.Contains(key) && !s_Previous.Contains(key);
        public static bool WasReleasedThisFrame(KeyCode key) => !s_Current.Contains(key) && s_Previous.Contains(key);
        public static bool AnyHeld => s_Current.Count > 0;

        public static bool AnyPressedThisFrame
        {
            get
            {
                foreach (var key in s_Current)
                {
                    if (!s_Previous.Contains(key)) return true;
                }
                return false;
            }
        }

        public static IEnumerable<KeyCode> HeldKeys => s_Current;

        internal static void Advance()
        {
            s_Previous = s_Current;
            s_Current = new HashSet<KeyCode>();
            foreach (var key in new List<KeyCode>(s_Pending.Keys))
            {
                s_Current.Add(key);
                int left = s_Pending[key];
                if (left == int.MaxValue) continue;
                if (left <= 1) s_Pending.Remove(key);
                else s_Pending[key] = left - 1;
            }
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Current = new HashSet<KeyCode>();
            s_Previous = new HashSet<KeyCode>();
        }
    }
}
