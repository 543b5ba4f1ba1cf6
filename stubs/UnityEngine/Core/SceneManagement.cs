// Stand-in for UnityEngine.SceneManagement: scenes built by builders registered in UnityEngine.StandIn.SceneRegistry.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Simulates scene loading: builders registered by name in SceneRegistry create each scene's
    /// objects, Scenes keeps the loaded list, the active scene, the queued loads and the
    /// frame-delayed operations, and SceneManager wraps that state in Unity's API, raising its
    /// events with any exception logged rather than thrown.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        internal SceneData Data => m_Data;

        public int handle => m_Data?.m_Handle ?? 0;
        public string name => m_Data?.m_Name;
        public string path => m_Data?.m_Path;
        public int buildIndex => m_Data?.m_BuildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.m_IsLoaded;
        /// <summary>
        /// Always false in this stub, unlike Unity, which reports unsaved scene changes in the
        /// editor.
        /// </summary>
        public bool isDirty => false;
        public int rootCount => m_Data?.m_Roots.Count ?? 0;

        public bool IsValid() => m_Data != null && m_Data.m_Valid;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        /// <summary>
        /// Never throws: a default Scene fills the list with nothing, unlike Unity, which throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (m_Data == null) return;
            foreach (var t in m_Data.m_Roots) rootGameObjects.Add(t.gameObject);
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Scenes.Loaded.Count;
        public static int sceneCountInBuildSettings => SceneRegistry.Count;

        public static Scene GetActiveScene() => new Scene(Scenes.Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.Data.m_Ddol) return false;
            Scenes.SetActive(scene.Data);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(Scenes.Loaded[index]);

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in Scenes.Loaded)
            {
                if (s.m_Name == name || s.m_Path == name) return new Scene(s);
            }
            return default;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in Scenes.Loaded)
            {
                if (s.m_BuildIndex == buildIndex) return new Scene(s);
            }
            return default;
        }

        // As in Unity, the load happens at the start of the next frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Scenes.CheckRegistered(sceneName)) return;
            Scenes.QueueLoad(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => LoadScene(SceneRegistry.NameAt(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Scenes.CheckRegistered(sceneName)) return null;
            return Scenes.AddOperation(() => Scenes.Load(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => LoadSceneAsync(SceneRegistry.NameAt(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        /// <summary>
        /// Lets the last loaded scene be unloaded, unlike Unity, which refuses to unload the last
        /// loaded scene and returns null.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var data = scene.Data;
            return Scenes.AddOperation(() => Scenes.Unload(data));
        }

        /// <summary>
        /// options is ignored in this stub, unlike Unity, where UnloadAllEmbeddedSceneObjects also
        /// unloads the scene's embedded objects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            Scenes.MoveRoot(go, scene.Data);
        }

        public static Scene CreateScene(string sceneName) => new Scene(Scenes.Create(sceneName, true));

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => Invoke(() => sceneLoaded?.Invoke(scene, mode));
        internal static void RaiseUnloaded(Scene scene) => Invoke(() => sceneUnloaded?.Invoke(scene));
        internal static void RaiseActiveChanged(Scene from, Scene to) => Invoke(() => activeSceneChanged?.Invoke(from, to));

        private static void Invoke(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// The path is built from the registered name under a fixed Assets/Scenes folder, whereas
        /// Unity returns the path listed in the build settings.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < SceneRegistry.Count ? $"Assets/Scenes/{SceneRegistry.NameAt(buildIndex)}.unity" : string.Empty;
    }
}

namespace UnityEngine.StandIn
{
    // Scene contents by name: the builder creates the scene's GameObjects when it loads.
    public static class SceneRegistry
    {
        private static readonly List<(string Name, Action Builder)> s_Scenes = new List<(string, Action)>();

        // Registration order gives the build index.
        public static void Register(string sceneName, Action builder)
        {
            int i = IndexOf(sceneName);
            if (i >= 0) s_Scenes[i] = (sceneName, builder);
            else s_Scenes.Add((sceneName, builder));
        }

        public static bool IsRegistered(string sceneName) => IndexOf(sceneName) >= 0;

        public static void Clear() => s_Scenes.Clear();

        internal static int Count => s_Scenes.Count;

        internal static string NameAt(int buildIndex) => buildIndex >= 0 && buildIndex < s_Scenes.Count ? s_Scenes[buildIndex].Name : "#" + buildIndex;

        internal static int IndexOf(string sceneName) => s_Scenes.FindIndex(s => s.Name == sceneName);

        internal static Action BuilderOf(string sceneName)
        {
            int i = IndexOf(sceneName);
            return i >= 0 ? s_Scenes[i].Builder : null;
        }
    }

    internal sealed class SceneData
    {
        public int m_Handle;
        public string m_Name;
        public string m_Path;
        public int m_BuildIndex = -1;
        public bool m_IsLoaded;
        public bool m_Valid = true;
        public bool m_Ddol;
        public readonly List<Transform> m_Roots = new List<Transform>();
    }

    internal static class Scenes
    {
        private static int s_NextHandle;
        private static SceneData s_Ddol;
        private static SceneData s_Loading;
        private static readonly List<(string Name, SceneManagement.LoadSceneMode Mode)> s_Queued = new List<(string, SceneManagement.LoadSceneMode)>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();

        public static readonly List<SceneData> Loaded = new List<SceneData>();
        public static SceneData Active { get; private set; }

        // Where new root objects go: the scene being built, else the active scene.
        public static SceneData Target => s_Loading ?? Active;

        static Scenes()
        {
            Active = Create("Untitled", true);
        }

        public static void Reset()
        {
            Loaded.Clear();
            s_Queued.Clear();
            s_Operations.Clear();
            s_Ddol = null;
            s_Loading = null;
            SceneRegistry.Clear();
            Active = Create("Untitled", true);
        }

        public static SceneData Create(string name, bool loaded)
        {
            int index = SceneRegistry.IndexOf(name);
            var data = new SceneData
            {
                m_Handle = ++s_NextHandle,
                m_Name = name,
                m_Path = SceneManagement.SceneUtility.GetScenePathByBuildIndex(index),
                m_BuildIndex = index,
                m_IsLoaded = loaded
            };
            Loaded.Add(data);
            return data;
        }

        public static bool CheckRegistered(string sceneName)
        {
            if (SceneRegistry.IsRegistered(sceneName)) return true;
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        public static void QueueLoad(string name, SceneManagement.LoadSceneMode mode) => s_Queued.Add((name, mode));

        public static void RunQueuedLoads()
        {
            var queued = s_Queued.ToArray();
            s_Queued.Clear();
            foreach (var (name, mode) in queued) Load(name, mode);
        }

        public static AsyncOperation AddOperation(Action activate)
        {
            var op = new AsyncOperation { m_Activate = activate, m_StartFrame = Time.frameCount };
            s_Operations.Add(op);
            return op;
        }

        // Each operation finishes on a later frame than it started, in order; one held by allowSceneActivation holds the rest.
        public static void TickOperations()
        {
            while (s_Operations.Count > 0)
            {
                var op = s_Operations[0];
                if (Time.frameCount <= op.m_StartFrame) return;
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return;
                s_Operations.RemoveAt(0);
                op.m_Activate();
                op.Complete();
            }
        }

        public static void Load(string name, SceneManagement.LoadSceneMode mode)
        {
            var data = Create(name, false);
            if (mode == SceneManagement.LoadSceneMode.Single)
            {
                SetActive(data);
                foreach (var old in Loaded.ToArray())
                {
                    if (old != data) Unload(old);
                }
            }
            var builder = SceneRegistry.BuilderOf(name);
            var previous = s_Loading;
            s_Loading = data;
            Engine.Suspend();
            try
            {
                builder?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Loading = previous;
                data.m_IsLoaded = true;
                Engine.Resume();
            }
            if (mode == SceneManagement.LoadSceneMode.Single) Time.MarkLevelLoad();
            SceneManagement.SceneManager.RaiseLoaded(new SceneManagement.Scene(data), mode);
        }

        public static void Unload(SceneData data)
        {
            if (!Loaded.Contains(data)) return;
            foreach (var root in data.m_Roots.ToArray()) Engine.DestroyNow(root.gameObject);
            Loaded.Remove(data);
            data.m_IsLoaded = false;
            data.m_Valid = false;
            if (Active == data)
            {
                Active = null;
                if (Loaded.Count > 0) SetActive(Loaded[0]);
            }
            SceneManagement.SceneManager.RaiseUnloaded(new SceneManagement.Scene(data));
        }

        public static void SetActive(SceneData data)
        {
            if (Active == data) return;
            var previous = Active;
            Active = data;
            SceneManagement.SceneManager.RaiseActiveChanged(new SceneManagement.Scene(previous), new SceneManagement.Scene(data));
        }

        public static void MoveRoot(GameObject go, SceneData to)
        {
            if (to == null || go.m_Scene == to) return;
            go.m_Scene?.m_Roots.Remove(go.transform);
            go.m_Scene = to;
            to.m_Roots.Add(go.transform);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (s_Ddol == null)
            {
                s_Ddol = new SceneData { m_Handle = ++s_NextHandle, m_Name = "DontDestroyOnLoad", m_Path = string.Empty, m_IsLoaded = true, m_Ddol = true };
            }
            MoveRoot(go, s_Ddol);
        }
    }
}
