// Stand-in for UnityEngine.ResourceManagement: operation handles (usable as coroutine yields and awaitable) and SceneInstance.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    // The shared state behind the handles of one operation.
    internal sealed class OperationState<TObject>
    {
        public TObject Result;
        public AsyncOperationStatus Status;
        public Exception Error;
        public bool IsDone;
        public bool Released;
        public Action<AsyncOperationHandle<TObject>> Completed;
        public Action Continuations;

        public void Finish(TObject result, Exception error)
        {
            if (IsDone) return;
            Result = result;
            Error = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            IsDone = true;
            if (error != null) Debug.LogException(error);
            var completed = Completed;
            var continuations = Continuations;
            Completed = null;
            Continuations = null;
            Run(() => completed?.Invoke(new AsyncOperationHandle<TObject>(this)));
            Run(continuations);
        }

        private static void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly OperationState<TObject> m_State;

        internal AsyncOperationHandle(OperationState<TObject> state)
        {
            m_State = state;
        }

        public TObject Result => m_State != null ? m_State.Result : default;
        public AsyncOperationStatus Status => m_State?.Status ?? AsyncOperationStatus.None;
        public bool IsDone => m_State != null && m_State.IsDone;

        public bool IsValid() => m_State != null && !m_State.Released;

        // Handlers added after completion run at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (m_State.IsDone) value(this);
                else m_State.Completed += value;
            }
            remove
            {
                if (m_State != null) m_State.Completed -= value;
            }
        }

        // A coroutine waiting on the handle resumes once it is done.
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        private readonly AsyncOperation m_Operation;
        private readonly Func<Scene> m_Scene;

        internal SceneInstance(AsyncOperation operation, Func<Scene> scene)
        {
            m_Operation = operation;
            m_Scene = scene;
        }

        public Scene Scene => m_Scene?.Invoke() ?? default;

        // Lets a scene loaded with activateOnLoad false activate.
        public AsyncOperation ActivateAsync()
        {
            m_Operation.allowSceneActivation = true;
            return m_Operation;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
    }
}

namespace Cysharp.Threading.Tasks
{
    // Stand-in for UniTask's Addressables support: `await handle` gives the result or throws the operation's error.
    public static class AddressablesAsyncExtensions
    {
        public static AsyncOperationHandleAwaiter<T> GetAwaiter<T>(this AsyncOperationHandle<T> handle) => new AsyncOperationHandleAwaiter<T>(handle);

        public readonly struct AsyncOperationHandleAwaiter<T> : ICriticalNotifyCompletion
        {
            private readonly AsyncOperationHandle<T> m_Handle;

            public AsyncOperationHandleAwaiter(AsyncOperationHandle<T> handle)
            {
                m_Handle = handle;
            }

            public bool IsCompleted => m_Handle.IsDone;

            public T GetResult()
            {
                if (m_Handle.Status == AsyncOperationStatus.Failed) throw m_Handle.m_State.Error;
                return m_Handle.Result;
            }

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (m_Handle.IsDone) continuation();
                else m_Handle.m_State.Continuations += continuation;
            }
        }
    }
}
