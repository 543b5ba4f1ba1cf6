// Stand-in for UnityEngine.InputSystem.InputBinding, InputControlScheme and Utilities.ReadOnlyArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        [field: SerializeField] public string name { get; set; }
        [field: SerializeField] public string path { get; set; }
        // Binding groups (control scheme names) separated by ';'.
        [field: SerializeField] public string groups { get; set; }
        [field: SerializeField] public bool isComposite { get; set; }
        [field: SerializeField] public bool isPartOfComposite { get; set; }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        // True when every field set on this mask matches binding; groups match when they share one group.
        public bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (groups == null) return true;
            var theirs = Split(binding.groups);
            return Split(groups).Any(g => theirs.Contains(g, StringComparer.OrdinalIgnoreCase));
        }

        private static string[] Split(string value) => (value ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);

    }

    [Serializable]
    public struct InputControlScheme
    {
        [SerializeField] private string m_Name;
        [SerializeField] internal DeviceRequirement[] m_Devices;

        public InputControlScheme(string name, IEnumerable<DeviceRequirement> devices = null)
        {
            m_Name = name;
            m_Devices = devices?.ToArray() ?? new DeviceRequirement[0];
        }

        public string name => m_Name;

        // True when a requirement's "<Layout>" path names the device's layout.
        public bool SupportsDevice(InputDevice device)
        {
            if (device == null || m_Devices == null) return false;
            foreach (var requirement in m_Devices)
            {
                // Only an exact layout name matches in this stub, whereas Unity also accepts
                // devices whose layout derives from the named one.
                string layout = (requirement.controlPath ?? "").Split('/')[0].Trim('<', '>');
                if (string.Equals(layout, device.layout, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        [Serializable]
        public struct DeviceRequirement
        {
            [field: SerializeField] public string controlPath { get; set; }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly IList<TValue> m_Items;

        public ReadOnlyArray(IList<TValue> items)
        {
            m_Items = items;
        }

        public int Count => m_Items?.Count ?? 0;
        public TValue this[int index] => m_Items[index];

        public IEnumerator<TValue> GetEnumerator() => (m_Items ?? new TValue[0]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
