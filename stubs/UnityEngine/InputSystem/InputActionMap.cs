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

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding bindingMask, out InputAction action);
    }

    [Serializable]
    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        [SerializeField] private string m_Name;
        [SerializeField] internal List<InputAction> m_Actions = new List<InputAction>();
        [NonSerialized] internal InputActionAsset m_Asset;

        public InputActionMap(string name = null)
        {
            m_Name = name;
        }

        public string name => m_Name;
        public InputActionAsset asset => m_Asset;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
        public bool enabled => m_Actions.Any(a => a.enabled);
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes => m_Asset != null ? m_Asset.controlSchemes : default;
        public IEnumerable<InputBinding> bindings => m_Actions.SelectMany(a => a.m_Bindings);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'");
            return found;
        }

        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            action = null;
            foreach (var a in m_Actions)
            {
                int index = a.m_Bindings.FindIndex(bindingMask.Matches);
                if (index < 0) continue;
                action = a;
                return index;
            }
            return -1;
        }

        public bool Contains(InputAction action) => m_Actions.Contains(action);
        public void Enable() => m_Actions.ForEach(a => a.Enable());
        public void Disable() => m_Actions.ForEach(a => a.Disable());
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => m_Actions.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => m_Name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        [SerializeField] internal List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        [SerializeField] internal List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_ControlSchemes.ToArray());
        public bool enabled => m_ActionMaps.Any(m => m.enabled);
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public IEnumerable<InputBinding> bindings => m_ActionMaps.SelectMany(m => m.bindings);
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var found = m_ActionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return found;
        }

        // "Map/Action" looks in that map; a plain name in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var found = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_ActionMaps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return found;
        }

        public int FindControlSchemeIndex(string name) => m_ControlSchemes.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));

        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            action = null;
            foreach (var map in m_ActionMaps)
            {
                int index = map.FindBinding(bindingMask, out action);
                if (index >= 0) return index;
            }
            return -1;
        }

        public bool Contains(InputAction action) => m_ActionMaps.Any(m => m.Contains(action));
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
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            map.m_Asset = asset;
            asset.m_ActionMaps.Add(map);
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            var action = new InputAction(name, type) { m_ActionMap = map };
            map.m_Actions.Add(action);
            if (binding != null) action.AddBinding(binding, groups: groups);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            action.m_Bindings.Add(new InputBinding { path = path, groups = groups, name = "" });
            return new BindingSyntax(action, action.m_Bindings.Count - 1);
        }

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

        public static void AddControlScheme(this InputActionAsset asset, InputControlScheme controlScheme) => asset.m_ControlSchemes.Add(controlScheme);

        public readonly struct BindingSyntax
        {
            private readonly InputAction m_Action;
            private readonly int m_Index;

            internal BindingSyntax(InputAction action, int index)
            {
                m_Action = action;
                m_Index = index;
            }

            public BindingSyntax WithGroup(string group)
            {
                var binding = m_Action.m_Bindings[m_Index];
                binding.groups = string.IsNullOrEmpty(binding.groups) ? group : binding.groups + ";" + group;
                m_Action.m_Bindings[m_Index] = binding;
                return this;
            }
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
                var devices = scheme.deviceRequirements.Append(new InputControlScheme.DeviceRequirement { controlPath = controlPath });
                m_Asset.m_ControlSchemes[m_Index] = new InputControlScheme(scheme.name, devices, scheme.bindingGroup);
                return this;
            }

            public InputControlScheme Done() => m_Asset.m_ControlSchemes[m_Index];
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
