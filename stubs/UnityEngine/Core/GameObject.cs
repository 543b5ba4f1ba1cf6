// Stand-in for UnityEngine.GameObject: components, activation, tag/layer, scene, lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        // Set on root objects only; children take their root's scene.
        internal SceneData m_Scene;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            Engine.TrackNew(this);
            if (components == null) return;
            foreach (var type in components) AddComponent(type);
        }

        // Bare object for the cloner: a Transform (or RectTransform), not tracked yet.
        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            Engine.CreateComponent(this, rectTransform ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;

        /// <summary>
        /// Stores any int, whereas Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Accepts any non-empty string as a tag, whereas Unity throws when the tag is not
            // defined in the project's tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// Plain string equality here, so an undefined tag just compares false, whereas Unity also
        /// logs an error for it.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    if (!t.gameObject.m_ActiveSelf) return false;
                }
                return !m_Destroyed;
            }
        }

        public bool isStatic { get; set; }

        public Scene scene => new Scene(transform.root.gameObject.m_Scene);

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Sync(this);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                return Engine.ReplaceWithRectTransform(this);
            }
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return transform;
            var component = Engine.CreateComponent(this, componentType);
            Engine.Sync(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
            {
                if (c.GetType().Name == type) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            Collect(this, type, list);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
            {
                if (c is T t) results.Add(t);
            }
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = GetComponent(type);
            if (own != null) return own;
            foreach (var child in transform.m_Children)
            {
                if (!includeInactive && !child.gameObject.m_ActiveSelf) continue;
                var found = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(this, type, includeInactive, list);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            var list = new List<Component>();
            CollectInChildren(this, typeof(T), includeInactive, list);
            foreach (var c in list) results.Add((T)(object)c);
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                var go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                var found = go.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components)
                {
                    if (c is T item) list.Add(item);
                }
            }
            return list.ToArray();
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Collect(t.gameObject, type, list);
            }
            return list.ToArray();
        }

        private static void Collect(GameObject go, Type type, List<Component> list)
        {
            foreach (var c in go.m_Components)
            {
                if (type.IsInstanceOfType(c)) list.Add(c);
            }
        }

        private static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            Collect(go, type, list);
            foreach (var child in go.transform.m_Children)
            {
                CollectInChildren(child.gameObject, type, includeInactive, list);
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var go in Engine.Subtree(this)) any |= Engine.SendMessage(go, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.IndexOf('/') >= 0)
                {
                    string path = name.TrimStart('/');
                    var root = go.transform;
                    if (root.m_Parent != null) continue;
                    int slash = path.IndexOf('/');
                    if (root.name != path.Substring(0, slash)) continue;
                    var t = root.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// This and FindGameObjectsWithTag give null or an empty array for a tag that was never
        /// defined, whereas Unity throws for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.AllGameObjects())
            {
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            }
            return list.ToArray();
        }
    }
}

