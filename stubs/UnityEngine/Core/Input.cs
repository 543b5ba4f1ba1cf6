// Stand-in for UnityEngine.Input (legacy): keys, default buttons and axes read from StandInKeyboard.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        // Unity's default Input Manager entries: negative keys, positive keys.
        private static readonly Dictionary<string, (KeyCode[] Negative, KeyCode[] Positive)> s_Axes =
            new Dictionary<string, (KeyCode[], KeyCode[])>
            {
                // Unity's default Input Manager also defines "Mouse X", "Mouse Y" and "Mouse
                // ScrollWheel". Those axes are missing from this table, so asking for any of them
                // throws ArgumentException in the stub.
                ["Horizontal"] = (new[] { KeyCode.LeftArrow, KeyCode.A }, new[] { KeyCode.RightArrow, KeyCode.D }),
                ["Vertical"] = (new[] { KeyCode.DownArrow, KeyCode.S }, new[] { KeyCode.UpArrow, KeyCode.W }),
                ["Submit"] = (new KeyCode[0], new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Z }),
                ["Cancel"] = (new KeyCode[0], new[] { KeyCode.Escape, KeyCode.X }),
                ["Jump"] = (new KeyCode[0], new[] { KeyCode.Space }),
                ["Fire1"] = (new KeyCode[0], new[] { KeyCode.LeftControl, KeyCode.Mouse0 }),
                ["Fire2"] = (new KeyCode[0], new[] { KeyCode.LeftAlt, KeyCode.Mouse1 }),
                ["Fire3"] = (new KeyCode[0], new[] { KeyCode.LeftShift, KeyCode.Mouse2 }),
                // The game's own entries (CrossPlatformInputManager), on the keys its action asset binds.
                ["Act1"] = (new KeyCode[0], new[] { KeyCode.X }),
                ["Act2"] = (new KeyCode[0], new[] { KeyCode.C }),
                ["Act3"] = (new KeyCode[0], new[] { KeyCode.V }),
            };

        private static readonly Dictionary<string, KeyCode> s_Names = new Dictionary<string, KeyCode>
        {
            ["up"] = KeyCode.UpArrow, ["down"] = KeyCode.DownArrow, ["left"] = KeyCode.LeftArrow, ["right"] = KeyCode.RightArrow,
            ["space"] = KeyCode.Space, ["return"] = KeyCode.Return, ["enter"] = KeyCode.KeypadEnter, ["escape"] = KeyCode.Escape,
            ["tab"] = KeyCode.Tab, ["backspace"] = KeyCode.Backspace, ["delete"] = KeyCode.Delete,
            ["left shift"] = KeyCode.LeftShift, ["right shift"] = KeyCode.RightShift,
            ["left ctrl"] = KeyCode.LeftControl, ["right ctrl"] = KeyCode.RightControl,
            ["left alt"] = KeyCode.LeftAlt, ["right alt"] = KeyCode.RightAlt,
        };

        /// <summary>
        /// In Unity these members report real pointer, text and touch state. In this stub they are
        /// fixed: position and scroll are always zero, mousePresent is false, inputString is empty
        /// and touchCount is 0.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => false;
        public static bool anyKey => StandInKeyboard.AnyHeld;
        public static bool anyKeyDown => StandInKeyboard.AnyPressedThisFrame;
        public static string inputString => string.Empty;
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => StandInKeyboard.IsHeld(key);
        public static bool GetKeyDown(KeyCode key) => StandInKeyboard.WasPressedThisFrame(key);
        public static bool GetKeyUp(KeyCode key) => StandInKeyboard.WasReleasedThisFrame(key);
        public static bool GetKey(string name) => GetKey(KeyOf(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyOf(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyOf(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool GetButton(string buttonName) => Any(buttonName, StandInKeyboard.IsHeld);

        public static bool GetButtonDown(string buttonName)
            => Any(buttonName, StandInKeyboard.WasPressedThisFrame) && !Any(buttonName, k => StandInKeyboard.IsHeld(k) && !StandInKeyboard.WasPressedThisFrame(k));

        public static bool GetButtonUp(string buttonName)
            => Any(buttonName, StandInKeyboard.WasReleasedThisFrame) && !Any(buttonName, StandInKeyboard.IsHeld);

        // Keyboard axes without smoothing: -1, 0 or 1.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName)
        {
            var axis = Axis(axisName);
            float value = 0f;
            foreach (var k in axis.Negative) if (StandInKeyboard.IsHeld(k)) { value -= 1f; break; }
            foreach (var k in axis.Positive) if (StandInKeyboard.IsHeld(k)) { value += 1f; break; }
            return value;
        }

        /// <summary>
        /// Unity's ResetInputAxes sets all axes and buttons back to 0 for one frame. This stub's
        /// body is empty, so calling it has no effect on later reads.
        /// </summary>
        public static void ResetInputAxes()
        {
        }

        private static (KeyCode[] Negative, KeyCode[] Positive) Axis(string name)
        {
            if (s_Axes.TryGetValue(name, out var axis)) return axis;
            throw new ArgumentException($"Input Axis {name} is not setup.");
        }

        private static bool Any(string buttonName, Func<KeyCode, bool> test)
        {
            var axis = Axis(buttonName);
            foreach (var k in axis.Positive) if (test(k)) return true;
            foreach (var k in axis.Negative) if (test(k)) return true;
            return false;
        }

        private static KeyCode KeyOf(string name)
        {
            string n = name.ToLowerInvariant();
            if (s_Names.TryGetValue(n, out var key)) return key;
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length > 1 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            if (Enum.TryParse(name, true, out KeyCode parsed)) return parsed;
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }
    }
}
