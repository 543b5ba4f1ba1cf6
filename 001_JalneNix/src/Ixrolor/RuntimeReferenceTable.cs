using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Ixrolor
{
    /// <summary>
    /// A scene's table of objects that commands reach through ExposedReference names. A play
    /// resolves through the first table found in its SceneForRuntimeReference.
    /// </summary>
    public class RuntimeReferenceTable : MonoBehaviour, IExposedPropertyTable
    {
        [Serializable]
        private class Entry
        {
            public PropertyName id;
            public Object target;
        }

        [SerializeField] private List<Entry> entries = new List<Entry>();

        /// <summary>
        /// Null when the scene is not loaded or holds no active table.
        /// </summary>
        public static RuntimeReferenceTable FindIn(Scene scene)
        {
            if (!scene.isLoaded) return null;

            foreach (var root in scene.GetRootGameObjects())
            {
                var table = root.GetComponentInChildren<RuntimeReferenceTable>();
                if (table) return table;
            }

            return null;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            var entry = entries.Find(e => e.id == id);
            if (entry != null)
            {
                entry.target = value;
            }
            else
            {
                entries.Add(new Entry { id = id, target = value });
            }
        }

        /// <summary>
        /// idValid is false only for an unknown id; a known id with a null target is valid.
        /// </summary>
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            var entry = entries.Find(e => e.id == id);
            idValid = entry != null;
            return entry?.target;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            entries.RemoveAll(e => e.id == id);
        }
    }
}
