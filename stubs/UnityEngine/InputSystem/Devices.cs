// Stand-in for the Input System's controls and devices: one keyboard (Keyboard.current) over StandInKeyboard.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl(string name, string layout, InputDevice device)
        {
            this.name = name;
            this.layout = layout;
            this.device = device ?? (InputDevice)this;
        }

        public string name { get; }
        public string layout { get; }
        public InputDevice device { get; }
    }

    public class InputDevice : InputControl
    {
        internal InputDevice(string name, string layout) : base(name, layout, null)
        {
        }
    }

    // Only the keys a project file names.
    public enum Key
    {
        /// <summary>
        /// The numeric values differ from Unity's Key enum, where the letters come after Space,
        /// Enter and the punctuation keys.
        /// </summary>
        None,
        F,
        G,
        H,
        T
    }

    public class Keyboard : InputDevice
    {
        // Input System control names whose KeyCode name differs; the rest parse by name.
        private static readonly Dictionary<string, KeyCode> s_Names = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase)
        {
            ["enter"] = KeyCode.Return, ["numpadEnter"] = KeyCode.KeypadEnter, ["upArrow"] = KeyCode.UpArrow,
            ["downArrow"] = KeyCode.DownArrow, ["leftArrow"] = KeyCode.LeftArrow, ["rightArrow"] = KeyCode.RightArrow,
            ["leftCtrl"] = KeyCode.LeftControl, ["rightCtrl"] = KeyCode.RightControl,
        };

        private readonly Dictionary<KeyCode, KeyControl> m_Keys = new Dictionary<KeyCode, KeyControl>();

        private Keyboard() : base("Keyboard", "Keyboard")
        {
        }

        /// <summary>
        /// Never null in this stub; Unity's Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => Control((KeyCode)Enum.Parse(typeof(KeyCode), key.ToString()));

        internal KeyControl Control(KeyCode code)
        {
            if (!m_Keys.TryGetValue(code, out var control))
            {
                control = new KeyControl(code, this);
                m_Keys[code] = control;
            }
            return control;
        }

        // The control a "<Keyboard>/name" path names; null for another device or an unknown key.
        internal static KeyControl FromPath(string path, out bool anyKey)
        {
            anyKey = false;
            if (string.IsNullOrEmpty(path) || !path.StartsWith("<Keyboard>/", StringComparison.OrdinalIgnoreCase)) return null;
            string key = path.Substring("<Keyboard>/".Length);
            if (key == "anyKey")
            {
                anyKey = true;
                return null;
            }
            if (key.Length == 1 && key[0] >= '0' && key[0] <= '9') return current.Control(KeyCode.Alpha0 + (key[0] - '0'));
            if (key.StartsWith("numpad", StringComparison.OrdinalIgnoreCase) && key.Length == 7 && char.IsDigit(key[6]))
            {
                return current.Control(KeyCode.Keypad0 + (key[6] - '0'));
            }
            if (s_Names.TryGetValue(key, out var code) || Enum.TryParse(key, true, out code)) return current.Control(code);
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : InputControl
    {
        /// <summary>
        /// Control names here are KeyCode names such as Alpha0 or F, where Unity names key controls
        /// like "1" or "f".
        /// </summary>
        internal KeyControl(KeyCode code, InputDevice device) : base(code.ToString(), "Key", device)
        {
            this.code = code;
        }

        internal KeyCode code { get; }
        public bool isPressed => StandInKeyboard.IsHeld(code);
        public bool wasPressedThisFrame => StandInKeyboard.WasPressedThisFrame(code);
    }
}
