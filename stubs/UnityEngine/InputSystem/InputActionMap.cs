// Stand-in for UnityEngine.InputSystem action maps, assets, references, collections and the setup API that builds them in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    [Serializable]
    public sealed class InputActionMap
    {
        [SerializeField] private string m_Name;
        [SerializeField] internal List<InputAction> m_Actions = new List<InputAction>();
        [NonSerialized] internal InputActionAsset m_Asset;

        public InputActionMap(string name = null)
        {
            m_Name = name;
        }

        public string name => m_Name;

        public void Enable() => m_Actions.ForEach(a => a.Enable());
        public void Disable() => m_Actions.ForEach(a => a.Disable());
        public override string ToString() => m_Name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection
    {
        [SerializeField] internal List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        [SerializeField] internal List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_ControlSchemes.ToArray());
        public InputBinding? bindingMask { get; set; }
        /// <summary>
        /// Stored but never consulted when bindings are read in this stub, unlike Unity, which
        /// limits the actions to the listed devices.
        /// </summary>
        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public bool Contains(InputAction action) => m_ActionMaps.Any(m => m.m_Actions.Contains(action));
        public void Enable() => m_ActionMaps.ForEach(m => m.Enable());
        public void Disable() => m_ActionMaps.ForEach(m => m.Disable());
        public IEnumerator<InputAction> GetEnumerator() => m_ActionMaps.SelectMany(m => m.m_Actions).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        private InputAction m_Action;

        public InputAction action => m_Action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        public void Set(InputAction action)
        {
            m_Action = action;
            name = action?.ToString();
        }

        public InputAction ToInputAction() => m_Action;
    }

    public static class InputActionSetupExtensions
    {
        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            map.m_Asset = asset;
            asset.m_ActionMaps.Add(map);
        }

        /// <summary>
        /// interactions, processors and expectedControlLayout are ignored in this stub, unlike
        /// Unity, which stores them on the action and its binding.
        /// </summary>
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var action = new InputAction(name, type) { m_ActionMap = map };
            map.m_Actions.Add(action);
            if (binding != null) action.m_Bindings.Add(new InputBinding { path = binding, groups = groups, name = "" });
            return action;
        }

        /// <summary>
        /// interactions and processors are ignored in this stub, unlike Unity, which stores them on
        /// the composite binding.
        /// </summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.m_Bindings.Add(new InputBinding { path = composite, name = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        public static ControlSchemeSyntax AddControlScheme(this InputActionAsset asset, string name)
        {
            asset.m_ControlSchemes.Add(new InputControlScheme(name));
            return new ControlSchemeSyntax(asset, asset.m_ControlSchemes.Count - 1);
        }

        public readonly struct CompositeSyntax
        {
            private readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            // Adds a part ("Up", "Down", "Left", "Right" for 2DVector; "Negative", "Positive" for 1DAxis).
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                // processors is ignored in this stub, unlike Unity, which stores it on the part
                // binding.
                m_Action.m_Bindings.Add(new InputBinding { name = name, path = binding, groups = groups, isPartOfComposite = true });
                return this;
            }
        }

        public readonly struct ControlSchemeSyntax
        {
            private readonly InputActionAsset m_Asset;
            private readonly int m_Index;

            internal ControlSchemeSyntax(InputActionAsset asset, int index)
            {
                m_Asset = asset;
                m_Index = index;
            }

            public ControlSchemeSyntax WithRequiredDevice(string controlPath)
            {
                var scheme = m_Asset.m_ControlSchemes[m_Index];
                var devices = scheme.m_Devices.Append(new InputControlScheme.DeviceRequirement { controlPath = controlPath });
                m_Asset.m_ControlSchemes[m_Index] = new InputControlScheme(scheme.name, devices);
                return this;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        // For "<Layout>/control" paths: the layout name and the control path; a composite's own entry gives nulls.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, out string deviceLayoutName, out string controlPath)
        {
            deviceLayoutName = null;
            controlPath = null;
            var binding = action.bindings[bindingIndex];
            // A composite gives an empty string in this stub, whereas Unity joins its parts'
            // display strings; other bindings give the raw control path rather than Unity's
            // control display name.
            if (binding.isComposite || string.IsNullOrEmpty(binding.path)) return "";
            int slash = binding.path.IndexOf('/');
            if (binding.path.StartsWith("<") && slash > 0)
            {
                deviceLayoutName = binding.path.Substring(1, slash - 2);
                controlPath = binding.path.Substring(slash + 1);
            }
            else
            {
                controlPath = binding.path;
            }
            return controlPath.Length == 1 ? controlPath.ToUpperInvariant() : controlPath;
        }
    }
}
