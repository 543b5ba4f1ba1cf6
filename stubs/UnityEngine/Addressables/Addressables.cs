// Stand-in for UnityEngine.AddressableAssets: loads from StandIn.AssetRegistry (filled by the host) on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key} of Type={type?.Name}")
        {
        }
    }

    public static class Addressables
    {
        // Each returns true once it has finished its operation.
        private static readonly List<(int Frame, Func<bool> Poll)> s_Pending = new List<(int, Func<bool>)>();

        static Addressables()
        {
            // Operations started on an earlier frame finish just before Update.
            Engine.PreUpdate += Tick;
        }

        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { AssetRegistry.Locator };

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            key = key is AssetReference reference ? reference.RuntimeKey : key;
            // Looks the key up in AssetRegistry at the PreUpdate of a later frame, never within
            // the call; Addressables resolves keys through its loaded catalogs instead.
            return Start<TObject>(state =>
            {
                if (AssetRegistry.TryGetAsset(key, out var asset) && asset is TObject result) state.Finish(result, null);
                else state.Finish(default, new InvalidKeyException(key, typeof(TObject)));
                return true;
            });
        }

        // With activateOnLoad false the handle finishes when the scene waits for activation (SceneInstance.ActivateAsync).
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single,
            bool activateOnLoad = true, int priority = 100)
        {
            string sceneName = AssetRegistry.SceneOf(key);
            var op = sceneName != null ? SceneManager.LoadSceneAsync(sceneName, loadMode) : null;
            if (op == null)
            {
                return Start<SceneInstance>(state =>
                {
                    state.Finish(default, new InvalidKeyException(key, typeof(SceneInstance)));
                    return true;
                });
            }
            op.allowSceneActivation = activateOnLoad;
            var scene = default(Scene);
            op.completed += _ => scene = SceneManager.GetSceneByName(sceneName);
            var instance = new SceneInstance(op, () => scene);
            return Start<SceneInstance>(state =>
            {
                if (!op.isDone && (activateOnLoad || op.progress < 0.9f)) return false;
                state.Finish(instance, null);
                return true;
            });
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
        {
            var instance = handle.Result;
            var scene = instance.Scene;
            var op = scene.isLoaded ? SceneManager.UnloadSceneAsync(scene) : null;
            return Start<SceneInstance>(state =>
            {
                if (op != null && !op.isDone) return false;
                if (autoReleaseHandle) Release(handle);
                state.Finish(instance, op == null ? new InvalidOperationException($"Scene {scene.name} is not loaded.") : null);
                return true;
            });
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            // Only flags the handle as released; Addressables' own Release lowers the reference
            // count and unloads the asset once nothing holds it.
            if (handle.m_State != null) handle.m_State.Released = true;
        }

        internal static void ClearPending() => s_Pending.Clear();

        private static AsyncOperationHandle<T> Start<T>(Func<OperationState<T>, bool> poll)
        {
            var state = new OperationState<T>();
            s_Pending.Add((Time.frameCount, () => poll(state)));
            return new AsyncOperationHandle<T>(state);
        }

        private static void Tick()
        {
            foreach (var pending in s_Pending.ToArray())
            {
                if (pending.Frame >= Time.frameCount) continue;
                bool done;
                try
                {
                    done = pending.Poll();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }
                if (done) s_Pending.Remove(pending);
            }
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID;
        [NonSerialized] internal Action m_Release;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual object RuntimeKey => m_AssetGUID ?? "";
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        // Releases the handle of this reference's last LoadAssetAsync.
        public virtual void ReleaseAsset()
        {
            m_Release?.Invoke();
            m_Release = null;
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            // A second load here just replaces the stored release; Addressables reports an error
            // when the reference is already loaded.
            m_Release = () => Addressables.Release(handle);
            return handle;
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid)
        {
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.StandIn
{
    // The assets and scenes Addressables finds by key or GUID; filled by the host and tests.
    public static class AssetRegistry
    {
        private static readonly Dictionary<object, Object> s_Assets = new Dictionary<object, Object>();
        private static readonly Dictionary<string, string> s_Scenes = new Dictionary<string, string>();

        internal static readonly IResourceLocator Locator = new RegistryLocator();

        public static void Register(object keyOrGuid, Object asset) => s_Assets[keyOrGuid] = asset;

        public static void RegisterScene(string key, string sceneName) => s_Scenes[key] = sceneName;

        // Forgets every entry and drops operations still pending.
        public static void Clear()
        {
            s_Assets.Clear();
            s_Scenes.Clear();
            AddressableAssets.Addressables.ClearPending();
        }

        internal static bool TryGetAsset(object key, out Object asset)
        {
            asset = null;
            return key != null && s_Assets.TryGetValue(key, out asset) && asset != null;
        }

        // A registered scene key, else a key naming a scene in SceneRegistry; null when neither.
        internal static string SceneOf(object key)
        {
            if (!(key is string name)) return null;
            if (s_Scenes.TryGetValue(name, out var sceneName)) return sceneName;
            return SceneRegistry.IsRegistered(name) ? name : null;
        }

        private sealed class RegistryLocator : IResourceLocator
        {
            public IEnumerable<object> Keys => s_Assets.Keys.Concat(s_Scenes.Keys).ToList();

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = null;
                Type found = key is string s && s_Scenes.ContainsKey(s) ? typeof(SceneInstance)
                    : TryGetAsset(key, out var asset) ? asset.GetType() : null;
                if (found == null || (type != null && !type.IsAssignableFrom(found))) return false;
                locations = new List<IResourceLocation> { new Location() };
                return true;
            }
        }

        private sealed class Location : IResourceLocation
        {
        }
    }
}
