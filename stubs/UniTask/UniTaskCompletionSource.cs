// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource(<T>): awaiters resume inside TrySet*.
using System;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly Promise<bool> promise = new Promise<bool>();

        public UniTask Task => new UniTask(promise);

        /// <summary>
        /// Only TrySetResult exists here; UniTask's own source also has TrySetException and
        /// TrySetCanceled.
        /// </summary>
        public bool TrySetResult() => promise.TrySetResult(true);
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> promise = new Promise<T>();

        public UniTask<T> Task => new UniTask<T>(promise);

        public bool TrySetResult(T result) => promise.TrySetResult(result);

        public bool TrySetException(Exception exception) => promise.TrySetException(exception);
    }
}
