// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners only (they are not serialized, so a clone starts without them). Invoke
    /// calls a snapshot, so listeners may add or remove listeners while it runs.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private List<Delegate> calls;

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
            foreach (var call in Snapshot())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
