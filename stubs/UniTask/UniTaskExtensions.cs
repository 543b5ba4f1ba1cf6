// Stand-in for UniTask's extension methods (Forget, Preserve, SuppressCancellationThrow, ToAsyncLazy, AsUniTask, ToCoroutine, ToUniTask of IObservable, awaiting AsyncOperation, GetCancellationTokenOnDestroy) and AsyncLazy.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>Drops the task; an exception it ends with is logged, cancellation is not.</summary>
        public static void Forget(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
                Observe(awaiter);
            else
                awaiter.UnsafeOnCompleted(() => Observe(awaiter));
        }

        /// <summary>The stand-in's tasks may be awaited any number of times already.</summary>
        public static UniTask Preserve(this UniTask task) => task;

        /// <summary>True when the task was canceled; other exceptions are thrown.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        public static AsyncLazy ToAsyncLazy(this UniTask task) => new AsyncLazy(task);

        /// <summary>
        /// Completes when the task does; a task finished on another thread is handed back through
        /// the caller's SynchronizationContext (the engine's, pumped in the Update stage).
        /// </summary>
        public static UniTask<T> AsUniTask<T>(this Task<T> task)
        {
            var promise = new Promise<T>();
            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = Thread.CurrentThread;
            task.ContinueWith(done =>
            {
                Action complete = () =>
                {
                    if (done.IsCompletedSuccessfully)
                        promise.TrySetResult(done.Result);
                    else if (done.IsCanceled)
                        promise.TrySetException(new TaskCanceledException(done));
                    else
                        promise.TrySetException(done.Exception.InnerException);
                };
                if (context == null || Thread.CurrentThread == thread)
                    complete();
                else
                    context.Post(_ => complete(), null);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return new UniTask<T>(promise);
        }

        /// <summary>Yields null each frame until the task ends, then throws its exception if any.</summary>
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            while (!awaiter.IsCompleted)
                yield return null;
            awaiter.GetResult();
        }

        private static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                TaskState.Report(e);
            }
        }
    }

    /// <summary>A task started once and awaited by every caller.</summary>
    public class AsyncLazy
    {
        private readonly UniTask task;

        internal AsyncLazy(UniTask task)
        {
            this.task = task;
        }

        public UniTask.Awaiter GetAwaiter() => task.GetAwaiter();
    }

    public static class UnityAsyncExtensions
    {
        /// <summary>Completes at the first Update tick that finds the operation done.</summary>
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            UniTask task = asyncOperation.isDone ? UniTask.CompletedTask : UniTask.WaitUntil(() => asyncOperation.isDone);
            return task.GetAwaiter();
        }

        /// <summary>A token canceled when the component's GameObject is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null)
                return new CancellationToken(true);
            AsyncDestroyTrigger trigger = component.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null)
                trigger = component.gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }
    }

    public static class UniTaskObservableExtensions
    {
        /// <summary>
        /// Subscribes at once. Completes with the first value (useFirstValue) or with the last
        /// value at OnCompleted; an empty sequence throws InvalidOperationException.
        /// </summary>
        public static UniTask<T> ToUniTask<T>(this IObservable<T> source, bool useFirstValue = false,
            CancellationToken cancellationToken = default)
        {
            var observer = new PromiseObserver<T>(useFirstValue);
            if (cancellationToken.IsCancellationRequested)
            {
                observer.Promise.TrySetException(new OperationCanceledException(cancellationToken));
                return new UniTask<T>(observer.Promise);
            }
            IDisposable subscription = source.Subscribe(observer);
            if (observer.Promise.IsCompleted)
            {
                subscription.Dispose();
                return new UniTask<T>(observer.Promise);
            }
            CancellationTokenRegistration registration = cancellationToken.Register(() =>
            {
                observer.Promise.TrySetException(new OperationCanceledException(cancellationToken));
            });
            observer.Promise.OnCompleted(() =>
            {
                registration.Dispose();
                subscription.Dispose();
            });
            return new UniTask<T>(observer.Promise);
        }

        private class PromiseObserver<T> : IObserver<T>
        {
            private readonly bool useFirstValue;
            private bool hasValue;
            private T lastValue;

            public PromiseObserver(bool useFirstValue)
            {
                this.useFirstValue = useFirstValue;
            }

            public Promise<T> Promise { get; } = new Promise<T>();

            public void OnNext(T value)
            {
                if (useFirstValue)
                {
                    Promise.TrySetResult(value);
                    return;
                }
                hasValue = true;
                lastValue = value;
            }

            public void OnError(Exception error)
            {
                Promise.TrySetException(error);
            }

            public void OnCompleted()
            {
                if (hasValue)
                    Promise.TrySetResult(lastValue);
                else
                    Promise.TrySetException(new InvalidOperationException("Sequence contains no elements."));
            }
        }
    }
}
