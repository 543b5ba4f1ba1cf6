/*
 * Keeps a lock held while at least one distinct key is registered. Lock and Unlock compare the
 * locked state before and after the change and fire OnLocked or OnUnlocked only on a real
 * transition. Both also push the current state into a subject on every call, and
 * OnLockStateChanged filters out repeated values. Lock() with no argument makes a disposable
 * session that is itself the key, so disposing it undoes exactly that lock.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Seldemex.Utilities
{
    public class LockerSubject
    {
        public LockerSubject(Action onLocked = null, Action onUnlocked = null)
        {
            OnLocked = onLocked;
            OnUnlocked = onUnlocked;
        }

        private List<object> Keys { get; } = new List<object>();
        public bool IsLocked => Keys.Count > 0;
        private Action OnLocked { get; }
        private Action OnUnlocked { get; }
        public IObservable<bool> OnLockStateChanged => onLockStateChanged.DistinctUntilChanged();
        private readonly Subject<bool> onLockStateChanged = new Subject<bool>();
        
        public IDisposable Lock()
        {
            var session = new LockerSession(this);
            Lock(session);
            return session;
        }

        public void Lock(object key)
        {
            var tempIsLocked = IsLocked;
            // Keys are matched with Equals, so two equal strings count as the same key. A
            // duplicate only logs a warning and leaves the count unchanged.
            if (Keys.Contains(key))
            {
                Debug.LogWarning($"LockerSubject: This key ({key}) is already registered.");
            }
            else
            {
                Keys.Add(key);
            }

            if (tempIsLocked != IsLocked) OnLocked?.Invoke();
            onLockStateChanged.OnNext(IsLocked);
        }

        public void Unlock(object key)
        {
            var tempIsLocked = IsLocked;
            if (!Keys.Contains(key))
            {
                Debug.LogWarning($"LockerSubject: This key ({key}) is not registered.");
            }
            else
            {
                Keys.Remove(key);
            }

            if (tempIsLocked != IsLocked) OnUnlocked?.Invoke();
            onLockStateChanged.OnNext(IsLocked);
        }

        private class LockerSession : IDisposable
        {
            private readonly LockerSubject subject;
            private bool isDisposed;

            public LockerSession(LockerSubject subject)
            {
                this.subject = subject;
            }

            public void Dispose()
            {
                // Guards against a second Dispose, which would otherwise log an unregistered-key
                // warning.
                if (isDisposed) return;
                isDisposed = true;
                subject.Unlock(this);
            }
        }
    }
}
