// Stand-in for UniTask's completion sources behind UniTask/UniTask<T>: a result slot whose continuations run inline when it completes.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal abstract class PromiseBase
    {
        /// <summary>
        /// Holds any number of continuations, so one task here can be awaited many times; a UniTask
        /// returned by UniTask's own async methods may be awaited only once unless Preserve is
        /// used.
        /// </summary>
        private List<Action> continuations;
        private ExceptionDispatchInfo error;

        public UniTaskStatus Status { get; private set; }

        public bool IsCompleted => Status != UniTaskStatus.Pending;

        /// <summary>Runs the continuation now if completed, else when completed (in order of registration).</summary>
        public void OnCompleted(Action continuation)
        {
            if (IsCompleted)
                continuation();
            else
                (continuations ??= new List<Action>()).Add(continuation);
        }

        /// <summary>An OperationCanceledException makes the promise Canceled, others Faulted.</summary>
        public bool TrySetException(Exception exception)
        {
            if (IsCompleted)
                return false;
            error = ExceptionDispatchInfo.Capture(exception);
            return Complete(exception is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted);
        }

        /// <summary>Throws the exception the promise ended with.</summary>
        public void ThrowIfFailed()
        {
            if (Status == UniTaskStatus.Pending)
                throw new InvalidOperationException("The task has not completed yet.");
            error?.Throw();
        }

        protected bool Complete(UniTaskStatus status)
        {
            if (IsCompleted)
                return false;
            Status = status;
            List<Action> list = continuations;
            continuations = null;
            if (list == null)
                return true;
            foreach (Action continuation in list)
            {
                try
                {
                    continuation();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }
    }

    internal sealed class Promise<T> : PromiseBase
    {
        private T result;

        public bool TrySetResult(T value)
        {
            if (IsCompleted)
                return false;
            result = value;
            return Complete(UniTaskStatus.Succeeded);
        }

        public T GetResult()
        {
            ThrowIfFailed();
            return result;
        }
    }
}
