// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent calls and
// runtime listeners, and for the editor's UnityEventTools that stores persistent calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    internal enum PersistentListenerMode
    {
        Void,
        Int,
        String
    }

    /// <summary>
    /// A call the editor stores in a serialized event: a public method of the target, by name,
    /// with no argument or a fixed int or string one. Instantiate copies it with its target
    /// remapped.
    /// </summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public int intArgument;
        public string stringArgument;

        public void Invoke()
        {
            // As in Unity, a call whose target is gone does nothing.
            if (!target)
                return;
            var (type, argument) = mode == PersistentListenerMode.Int ? (typeof(int), (object)intArgument) : (typeof(string), stringArgument);
            var types = mode == PersistentListenerMode.Void ? Type.EmptyTypes : new[] { type };
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, types, null);
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, mode == PersistentListenerMode.Void ? null : new[] { argument }, null);
        }
    }

    /// <summary>
    /// Persistent calls (serialized, so a clone has them, retargeted) run first, then runtime
    /// listeners (not serialized, so a clone starts without them). Invoke calls a snapshot, so
    /// listeners may add or remove listeners while it runs.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();
        private List<Delegate> calls;

        internal void AddPersistentCall(PersistentCall call) => persistentCalls.Add(call);

        private List<Delegate> Calls => calls ??= new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            // Removes every registration of the same delegate, as Unity does.
            Calls.RemoveAll(c => c.Equals(call));
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        protected void InvokePersistentCalls()
        {
            foreach (var call in persistentCalls.ToArray())
                call.Invoke();
        }

        protected Delegate[] Snapshot()
        {
            return Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (var call in Snapshot())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls();
            foreach (var call in Snapshot())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;
    using Object = UnityEngine.Object;

    /// <summary>
    /// The editor's way to store a persistent call in a serialized event: the call's target must
    /// be a UnityEngine.Object and its method public.
    /// </summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) =>
            unityEvent.AddPersistentCall(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) =>
            unityEvent.AddPersistentCall(new PersistentCall
            {
                target = (Object)call.Target, methodName = call.Method.Name, mode = PersistentListenerMode.Int, intArgument = argument
            });

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) =>
            unityEvent.AddPersistentCall(new PersistentCall
            {
                target = (Object)call.Target, methodName = call.Method.Name, mode = PersistentListenerMode.String, stringArgument = argument
            });
    }
}
