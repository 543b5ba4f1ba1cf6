// Stand-in of Unity's engine loop: objects, lifecycle and frames driven by the host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        // Per-frame hooks, raised in this order inside each frame.
        public static event Action EarlyUpdate;
        // Once per fixed step, before MonoBehaviour.FixedUpdate.
        public static event Action FixedUpdate;
        // Once per fixed step, after MonoBehaviour.FixedUpdate (physics and trigger checks).
        public static event Action PhysicsUpdate;
        public static event Action PreUpdate;
        public static event Action PreLateUpdate;
        public static event Action PostLateUpdate;

        public static int FrameCount => Time.frameCount;
        public static bool Quitting { get; internal set; }
        public static bool InStep { get; private set; }

        // Every Debug message since the last Reset.
        public static readonly List<(LogType Type, string Message)> LogMessages = new List<(LogType, string)>();

        public static SynchronizationContext MainThreadContext => s_Context;

        internal static GameObject s_Owner;
        private static int s_Suspend;
        // Objects whose lifecycle waits for Resume (scene builders and clones run suspended).
        private static readonly List<GameObject> s_Deferred = new List<GameObject>();
        private static readonly MainThreadSynchronizationContext s_Context = new MainThreadSynchronizationContext();
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        private static readonly List<Component> s_Ticking = new List<Component>();
        private static readonly List<(Object Target, float Due)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly HashSet<Object> s_Destroying = new HashSet<Object>();

        static Engine()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        public static void SetPaths(string persistentDataPath, string streamingAssetsPath)
        {
            Application.s_PersistentDataPath = persistentDataPath;
            Application.s_StreamingAssetsPath = streamingAssetsPath;
            PlayerPrefs.Unload();
        }

        // Destroys every object and scene, and resets time, input, player loop, scene registry, prefs cache and logs.
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_Suspend = 0;
            s_Deferred.Clear();
            foreach (var go in s_GameObjects.ToArray())
            {
                if (Object.IsAlive(go) && go.transform.m_Parent == null) DestroyNow(go);
            }
            foreach (var so in s_Scriptables.ToArray()) DestroyNow(so);
            s_GameObjects.Clear();
            s_Scriptables.Clear();
            s_Ticking.Clear();
            s_PendingDestroy.Clear();
            s_Destroying.Clear();
            Coroutines.Clear();
            s_Context.Clear();
            Scenes.Reset();
            Time.Reset();
            StandInKeyboard.Reset();
            LowLevel.PlayerLoop.Reset();
            PlayerPrefs.Unload();
            // Reseeds with 0 so each reset replays the same random sequence, whereas Unity starts
            // each run with a varying seed.
            Random.InitState(0);
            Quitting = false;
            LogMessages.Clear();
        }

        // Runs whole frames.
        public static void Step(int frames = 1)
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
            // Frames advance only when a caller asks for them here, so nothing ticks between
            // calls, whereas Unity runs its player loop on its own every frame.
            for (int i = 0; i < frames; i++) RunFrame();
        }

        private static void RunFrame()
        {
            InStep = true;
            try
            {
                Time.BeginFrame();
                StandInKeyboard.Advance();
                Scenes.RunQueuedLoads();
                RunStage(typeof(PlayerLoop.Initialization));
                Raise(EarlyUpdate);
                RunStage(typeof(PlayerLoop.EarlyUpdate));
                int steps = Time.FixedStepsThisFrame();
                for (int i = 0; i < steps; i++)
                {
                    Time.BeginFixedStep();
                    Raise(FixedUpdate);
                    RunStage(typeof(PlayerLoop.FixedUpdate));
                    Time.EndFixedStep();
                }
                Time.EndFixedSteps();
                Raise(PreUpdate);
                RunStage(typeof(PlayerLoop.PreUpdate));
                Scenes.TickOperations();
                RunStage(typeof(PlayerLoop.Update));
                Raise(PreLateUpdate);
                RunStage(typeof(PlayerLoop.PreLateUpdate));
                Raise(PostLateUpdate);
                RunStage(typeof(PlayerLoop.PostLateUpdate));
                RunDestroys();
            }
            finally
            {
                InStep = false;
                Time.EndFrame();
            }
        }

        // Work the engine does at its own markers of the player loop.
        private static readonly Dictionary<Type, Action> s_Markers = new Dictionary<Type, Action>
        {
            [typeof(PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate)] = () =>
            {
                RunStarts();
                Tick(l => l.FixedUpdate);
            },
            [typeof(PlayerLoop.FixedUpdate.Physics2DFixedUpdate)] = () => Raise(PhysicsUpdate),
            [typeof(PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)] = () => Coroutines.Resume(Coroutines.Timing.FixedUpdate),
            [typeof(PlayerLoop.Update.ScriptRunBehaviourUpdate)] = () =>
            {
                RunStarts();
                Tick(l => l.Update);
                s_Context.Pump();
            },
            [typeof(PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate)] = () => Coroutines.Resume(Coroutines.Timing.Update),
            [typeof(PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)] = () => Tick(l => l.LateUpdate),
            [typeof(PlayerLoop.PostLateUpdate.FinishFrameRendering)] = () => Coroutines.Resume(Coroutines.Timing.EndOfFrame),
        };

        // Runs the stage's systems in order; engine markers missing from a custom loop still run at the end.
        private static void RunStage(Type stage)
        {
            var ran = new HashSet<Type>();
            foreach (var system in LowLevel.PlayerLoop.Current.subSystemList ?? new LowLevel.PlayerLoopSystem[0])
            {
                if (system.type == stage) RunSystem(system, ran);
            }
            // Unity stops a callback kind when its system, such as ScriptRunBehaviourUpdate, is
            // removed from the player loop, but here that work is still done after the stage's own
            // systems.
            foreach (var marker in s_Markers)
            {
                if (marker.Key.DeclaringType == stage && !ran.Contains(marker.Key)) RunMarker(marker.Key, ran);
            }
        }

        private static void RunSystem(LowLevel.PlayerLoopSystem system, HashSet<Type> ran)
        {
            if (system.updateDelegate != null)
            {
                try
                {
                    system.updateDelegate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (system.type != null && s_Markers.ContainsKey(system.type) && !ran.Contains(system.type)) RunMarker(system.type, ran);
            if (system.subSystemList == null) return;
            foreach (var sub in system.subSystemList) RunSystem(sub, ran);
        }

        private static void RunMarker(Type marker, HashSet<Type> ran)
        {
            ran.Add(marker);
            s_Markers[marker]();
        }

        private static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action handler in hook.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Start once, before the first FixedUpdate/Update, for active and enabled components; Starts may create more.
        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var c in s_Ticking.ToArray())
                {
                    if (c.m_Started || c.m_Destroyed || !c.m_OnEnabled) continue;
                    c.m_Started = true;
                    any = true;
                    var result = Lifecycle.Call(c, Lifecycle.Of(c.GetType()).Start);
                    if (result is IEnumerator routine && c is MonoBehaviour mb && Object.IsAlive(mb)) mb.StartCoroutine(routine);
                }
                if (!any) return;
            }
        }

        private static void Tick(Func<Lifecycle, System.Reflection.MethodInfo> pick)
        {
            foreach (var c in s_Ticking.ToArray())
            {
                if (!c.m_Started || c.m_Destroyed || !c.m_OnEnabled) continue;
                var method = pick(Lifecycle.Of(c.GetType()));
                if (method != null) Lifecycle.Call(c, method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 16 && s_PendingDestroy.Count > 0; pass++)
            {
                var due = s_PendingDestroy.FindAll(p => p.Due <= Time.time || !Object.IsAlive(p.Target));
                if (due.Count == 0) break;
                s_PendingDestroy.RemoveAll(p => p.Due <= Time.time || !Object.IsAlive(p.Target));
                foreach (var p in due) DestroyNow(p.Target);
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Ticking.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj) || !s_Destroying.Add(obj)) return;
            try
            {
                switch (obj)
                {
                    case GameObject go:
                        DestroyGameObject(go);
                        break;
                    case Transform _:
                        Debug.LogError("Destroying the transform component is not allowed.");
                        break;
                    case Component c:
                        DisableAndDestroy(c);
                        c.m_GameObject.m_Components.Remove(c);
                        c.m_Destroyed = true;
                        break;
                    default:
                        if (obj.m_OnEnabled)
                        {
                            obj.m_OnEnabled = false;
                            Lifecycle.Call(obj, Lifecycle.Of(obj.GetType()).OnDisable);
                        }
                        if (obj.m_Awoken) Lifecycle.Call(obj, Lifecycle.Of(obj.GetType()).OnDestroy);
                        obj.m_Destroyed = true;
                        if (obj is ScriptableObject so) s_Scriptables.Remove(so);
                        break;
                }
            }
            finally
            {
                s_Destroying.Remove(obj);
            }
        }

        private static void DisableAndDestroy(Component c)
        {
            if (c.m_Destroyed) return;
            var l = Lifecycle.Of(c.GetType());
            if (c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                Lifecycle.Call(c, l.OnDisable);
            }
            if (c is MonoBehaviour mb) Coroutines.StopOwner(mb, true);
            if (c.m_Awoken) Lifecycle.Call(c, l.OnDestroy);
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = Subtree(go);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!c.m_OnEnabled) continue;
                    c.m_OnEnabled = false;
                    Lifecycle.Call(c, Lifecycle.Of(c.GetType()).OnDisable);
                }
            }
            foreach (var g in all)
            {
                foreach (var c in g.m_Components.ToArray()) DisableAndDestroy(c);
            }
            if (go.m_Destroyed) return;
            var t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.m_Roots.Remove(t);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            AddSubtree(root.transform, list);
            return list;
        }

        private static void AddSubtree(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (var child in t.m_Children) AddSubtree(child, list);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed) yield return go;
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            var result = new List<Object>();
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in s_Scriptables)
                {
                    if (type.IsInstanceOfType(so) && !so.m_Destroyed) result.Add(so);
                }
            }
            foreach (var go in AllGameObjects())
            {
                if (firstOnly && result.Count > 0) break;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c)) result.Add(c);
                }
            }
            return result;
        }

        internal static void TrackNew(GameObject go)
        {
            s_GameObjects.Add(go);
            if (s_Suspend > 0) s_Deferred.Add(go);
            if (go.transform.m_Parent == null && go.m_Scene == null)
            {
                go.m_Scene = Scenes.Target;
                go.m_Scene.m_Roots.Add(go.transform);
            }
        }

        internal static void TrackScriptable(ScriptableObject so)
        {
            s_Scriptables.Add(so);
            so.m_Awoken = true;
            var l = Lifecycle.Of(so.GetType());
            Lifecycle.Call(so, l.Awake);
            if (so.m_Destroyed) return;
            so.m_OnEnabled = true;
            Lifecycle.Call(so, l.OnEnable);
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type)) throw new ArgumentException($"{type} is not a Component");
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError($"Cannot add component of abstract type {type.Name}");
                return null;
            }
            var previous = s_Owner;
            s_Owner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
                Cloner.FillDefaults(c);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_Owner = previous;
            }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }

        internal static RectTransform ReplaceWithRectTransform(GameObject go)
        {
            var old = go.transform;
            s_Owner = go;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            s_Owner = null;
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children) child.m_Parent = rt;
            var siblings = old.m_Parent != null ? old.m_Parent.m_Children : go.m_Scene?.m_Roots;
            if (siblings != null) siblings[siblings.IndexOf(old)] = rt;
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        // Moves a transform under a new parent (or to its scene's roots) without changing local values.
        internal static void Reparent(Transform t, Transform parent)
        {
            var go = t.gameObject;
            var scene = t.root.gameObject.m_Scene;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else scene?.m_Roots.Remove(t);
            t.m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(t);
                go.m_Scene = null;
            }
            else
            {
                go.m_Scene = scene;
                scene?.m_Roots.Add(t);
            }
        }

        internal static void Suspend() => s_Suspend++;

        // Ends a Suspend; the outermost one brings the objects touched meanwhile to their lifecycle state.
        internal static void Resume()
        {
            if (--s_Suspend > 0) return;
            var touched = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (var go in touched) Sync(go);
        }

        // Brings every component under go to its due lifecycle state (Awake, OnEnable, OnDisable).
        internal static void Sync(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (s_Suspend > 0)
            {
                s_Deferred.Add(go);
                return;
            }
            foreach (var g in Subtree(go))
            {
                foreach (var c in g.m_Components.ToArray()) SyncComponent(c);
            }
        }

        internal static void Sync(Component c)
        {
            if (s_Suspend > 0) s_Deferred.Add(c.m_GameObject);
            else SyncComponent(c);
        }

        private static void SyncComponent(Component c)
        {
            if (c == null || c.m_Destroyed || s_Destroying.Contains(c)) return;
            var go = c.m_GameObject;
            bool active = go.activeInHierarchy;
            var l = Lifecycle.Of(c.GetType());
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                if (l.Ticks) s_Ticking.Add(c);
                Lifecycle.Call(c, l.Awake);
                if (c.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            bool enable = active && (!(c is Behaviour b) || b.m_Enabled);
            if (enable && !c.m_OnEnabled)
            {
                c.m_OnEnabled = true;
                Lifecycle.Call(c, l.OnEnable);
            }
            else if (!enable && c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                Lifecycle.Call(c, l.OnDisable);
            }
            if (!active && c is MonoBehaviour mb) Coroutines.StopOwner(mb, false);
        }

        // Calls methodName on every enabled MonoBehaviour of an active go; true when one had it.
        internal static bool SendMessage(GameObject go, string methodName, object value)
        {
            bool found = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.m_Enabled || mb.m_Destroyed) continue;
                var method = Lifecycle.FindMethod(c.GetType(), methodName, value);
                if (method == null) continue;
                found = true;
                Lifecycle.Call(c, method, value);
            }
            return found;
        }

        private sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            private readonly object m_Gate = new object();
            private readonly Queue<(SendOrPostCallback Callback, object State)> m_Queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_Gate) m_Queue.Enqueue((d, state));
            }

            /// <summary>
            /// Runs the callback at once on whatever thread calls Send, whereas Unity's context,
            /// called off the main thread, queues the callback and blocks until the main thread has
            /// run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void Clear()
            {
                lock (m_Gate) m_Queue.Clear();
            }

            // Runs the callbacks queued before this call; later posts wait for the next frame.
            public void Pump()
            {
                int count;
                lock (m_Gate) count = m_Queue.Count;
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback Callback, object State) item;
                    lock (m_Gate)
                    {
                        if (m_Queue.Count == 0) return;
                        item = m_Queue.Dequeue();
                    }
                    try
                    {
                        item.Callback(item.State);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
