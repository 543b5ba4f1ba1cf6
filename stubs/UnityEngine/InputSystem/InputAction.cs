// Stand-in for UnityEngine.InputSystem.InputAction: enabled actions poll the stand-in keyboard once per frame (Engine.EarlyUpdate).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    [Serializable]
    public sealed class InputAction : IDisposable
    {
        private const float PressPoint = 0.5f;
        private static readonly List<InputAction> s_Enabled = new List<InputAction>();

        [SerializeField] private string m_Name;
        [SerializeField] private InputActionType m_Type;
        [SerializeField] internal List<InputBinding> m_Bindings = new List<InputBinding>();
        [NonSerialized] internal InputActionMap m_ActionMap;
        [NonSerialized] private bool m_Enabled;
        [NonSerialized] private bool m_BlockedUntilRelease;
        [NonSerialized] private object m_Value;
        [NonSerialized] private float m_Actuation;
        [NonSerialized] private InputControl m_Control;
        [NonSerialized] private int m_PerformedFrame = -1;

        static InputAction()
        {
            Engine.EarlyUpdate += () =>
            {
                foreach (var action in s_Enabled.ToArray()) action.Poll();
            };
        }

        /// <summary>
        /// interactions, processors and expectedControlType are ignored in this stub, unlike Unity,
        /// which applies the interactions and processors to the added binding and keeps the
        /// expected control type.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            if (binding != null) m_Bindings.Add(new InputBinding { path = binding, name = "" });
        }

        // Raised as Unity does: a button when pressed; a value action when its value changes while actuated;
        // a pass-through action on every change.
        public event Action<CallbackContext> performed;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        // True on a frame the action was performed.
        public bool triggered => m_PerformedFrame == Time.frameCount;

        // Button actions read 1 or 0; 2DVector composites read a Vector2; float reads the actuation of either.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!m_Enabled) return default;
            if (m_Value is TValue value) return value;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)m_Actuation;
            // A type the action cannot give, such as Vector2 from a button, returns default in
            // this stub, whereas Unity throws an InvalidOperationException.
            return default;
        }

        // Like Unity, a button held when the action is enabled counts only after it is released and pressed again.
        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            s_Enabled.Add(this);
            Evaluate(out _, out float actuation, out _);
            m_BlockedUntilRelease = m_Type == InputActionType.Button && actuation >= PressPoint;
            m_Value = null;
            m_Actuation = 0f;
        }

        public void Disable()
        {
            m_Enabled = false;
            s_Enabled.Remove(this);
            m_Actuation = 0f;
            m_Value = null;
        }

        public void Dispose() => Disable();

        public override string ToString() => m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name;

        private void Poll()
        {
            Evaluate(out object value, out float actuation, out var control);
            if (m_BlockedUntilRelease)
            {
                if (actuation >= PressPoint) return;
                m_BlockedUntilRelease = false;
            }
            object oldValue = m_Value ?? (value is Vector2 ? (object)Vector2.zero : 0f);
            float oldActuation = m_Actuation;
            m_Value = value;
            m_Actuation = actuation;
            if (control != null) m_Control = control;
            bool performedNow = m_Type == InputActionType.Button
                ? actuation >= PressPoint && oldActuation < PressPoint
                : !Equals(value, oldValue) && (m_Type == InputActionType.PassThrough || actuation > 0f);
            if (performedNow) Raise();
        }

        private void Raise()
        {
            m_PerformedFrame = Time.frameCount;
            if (performed == null) return;
            var context = new CallbackContext(this, m_Control);
            foreach (Action<CallbackContext> handler in performed.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // The strongest binding wins; composites combine their parts.
        private void Evaluate(out object value, out float actuation, out InputControl control)
        {
            value = null;
            actuation = 0f;
            control = null;
            bool vector = false;
            InputBinding? mask = m_ActionMap?.m_Asset?.bindingMask;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var binding = m_Bindings[i];
                if (binding.isPartOfComposite) continue;
                object v;
                float a;
                InputControl c;
                if (binding.isComposite)
                {
                    vector |= binding.path == "2DVector";
                    EvaluateComposite(i, mask, out v, out a, out c);
                }
                else
                {
                    if (mask != null && !mask.Value.Matches(binding)) continue;
                    a = ReadPath(binding.path, out c);
                    v = a;
                }
                if (a > actuation || value == null)
                {
                    value = v;
                    actuation = a;
                    control = c ?? control;
                }
            }
            if (vector && !(value is Vector2)) value = Vector2.zero;
        }

        private void EvaluateComposite(int index, InputBinding? mask, out object value, out float actuation, out InputControl control)
        {
            control = null;
            float up = 0f, down = 0f, left = 0f, right = 0f, positive = 0f, negative = 0f;
            for (int i = index + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                var part = m_Bindings[i];
                if (mask != null && !mask.Value.Matches(part)) continue;
                float a = ReadPath(part.path, out var c);
                if (a > 0f) control = c;
                switch (part.name?.ToLowerInvariant())
                {
                    case "up": up = Math.Max(up, a); break;
                    case "down": down = Math.Max(down, a); break;
                    case "left": left = Math.Max(left, a); break;
                    case "right": right = Math.Max(right, a); break;
                    case "positive": positive = Math.Max(positive, a); break;
                    case "negative": negative = Math.Max(negative, a); break;
                }
            }
            if (m_Bindings[index].path == "2DVector")
            {
                // Digital keys give a normalized direction, as the 2DVector composite's default mode.
                var v = new Vector2(right - left, up - down);
                if (v.sqrMagnitude > 1f) v = v.normalized;
                value = v;
                actuation = v.magnitude;
            }
            else
            {
                float f = positive - negative;
                value = f;
                actuation = Math.Abs(f);
            }
        }

        /// <summary>
        /// Only keyboard paths are read in this stub, whereas Unity resolves bindings on any
        /// device, such as gamepads, mice and touchscreens.
        /// </summary>
        private static float ReadPath(string path, out InputControl control)
        {
            control = Keyboard.FromPath(path, out bool anyKey);
            if (anyKey)
            {
                foreach (var key in StandInKeyboard.HeldKeys)
                {
                    control = Keyboard.current.Control(key);
                    return 1f;
                }
                return 0f;
            }
            return control is KeyControl key1 && key1.isPressed ? 1f : 0f;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control)
            {
                this.action = action;
                this.control = control;
            }

            public InputAction action { get; }
            public InputControl control { get; }
        }
    }
}
