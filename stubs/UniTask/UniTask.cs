// Stand-in for Cysharp.Threading.Tasks.UniTask / UniTask<T>: structs over a promise; waits run on the stand-in frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending,
        Succeeded,
        Faulted,
        Canceled,
    }

    /// <summary>Update resumes in Engine.PreUpdate, before MonoBehaviour.Update.</summary>
    public enum PlayerLoopTiming
    {
        /// <summary>
        /// Only three timings exist here; UniTask's own PlayerLoopTiming also has others, such as
        /// Initialization, EarlyUpdate, PreUpdate and PostLateUpdate.
        /// </summary>
        FixedUpdate,
        Update,
        PreLateUpdate,
    }

    /// <summary>Realtime counts unscaled virtual time, as nothing waits on the wall clock.</summary>
    public enum DelayType
    {
        DeltaTime,
        UnscaledDeltaTime,
        Realtime,
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly PromiseBase promise;

        internal UniTask(PromiseBase promise)
        {
            this.promise = promise;
        }

        public static UniTask CompletedTask => default;

        public UniTaskStatus Status => promise?.Status ?? UniTaskStatus.Succeeded;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        /// <summary>Continuations run inline where the task completes (on the stand-in loop).</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly PromiseBase promise;

            internal Awaiter(PromiseBase promise)
            {
                this.promise = promise;
            }

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public void GetResult() => promise?.ThrowIfFailed();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (promise == null)
                    continuation();
                else
                    promise.OnCompleted(continuation);
            }
        }

        /// <summary>
        /// Returns a UniTask here, whereas UniTask's own parameterless Yield returns a
        /// YieldAwaitable.
        /// </summary>
        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, CancellationToken.None);

        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            return Wait(LoopRunner.ToStage(timing), cancellationToken, () => true);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);

        /// <summary>Resumes at the timing in a frame after the current one.</summary>
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return DelayFrame(1, timing, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            int start = Engine.FrameCount;
            return Wait(LoopRunner.ToStage(delayTiming), cancellationToken, () => Engine.FrameCount - start >= delayFrameCount);
        }

        public static UniTask WaitForFixedUpdate(CancellationToken cancellationToken = default)
        {
            return Yield(PlayerLoopTiming.FixedUpdate, cancellationToken);
        }

        /// <summary>The predicate is first checked at the next tick of the timing.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            return Wait(LoopRunner.ToStage(timing), cancellationToken, predicate);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            return WaitUntil(() => !predicate(), timing, cancellationToken);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        }

        /// <summary>
        /// Adds the frame's delta (scaled for DeltaTime, else unscaled) at each tick after the
        /// current frame and resumes once the sum reaches the delay.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int start = Engine.FrameCount;
            double delay = delayTimeSpan.TotalSeconds;
            double elapsed = 0d;
            return Wait(LoopRunner.ToStage(delayTiming), cancellationToken, () =>
            {
                if (Engine.FrameCount == start)
                    return false;
                elapsed += delayType == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
                return elapsed >= delay - 1e-6;
            });
        }

        /// <summary>No threads in the stand-in: the code after it goes on on the main thread.</summary>
        public static UniTask SwitchToThreadPool() => CompletedTask;

        /// <summary>
        /// Completes at once with no switch of thread; UniTask's own version returns an awaitable
        /// that, when called off the main thread, resumes on the main thread's player loop.
        /// </summary>
        public static UniTask SwitchToMainThread() => CompletedTask;

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        /// <summary>Completes when all have; throws the first failure (by position) once all are done.</summary>
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            UniTask[] array = tasks.ToArray();
            var promise = new Promise<bool>();
            int remaining = array.Length + 1;
            Action one = () =>
            {
                if (--remaining > 0)
                    return;
                foreach (UniTask task in array)
                {
                    if (task.promise != null && task.promise.Status != UniTaskStatus.Succeeded)
                    {
                        try
                        {
                            task.promise.ThrowIfFailed();
                        }
                        catch (Exception e)
                        {
                            promise.TrySetException(e);
                            return;
                        }
                    }
                }
                promise.TrySetResult(true);
            };
            foreach (UniTask task in array)
                task.GetAwaiter().UnsafeOnCompleted(one);
            one();
            return new UniTask(promise);
        }

        /// <summary>Index of the first task to finish; its exception, if any, is thrown.</summary>
        public static UniTask<int> WhenAny(IEnumerable<UniTask> tasks)
        {
            UniTask[] array = tasks.ToArray();
            var promise = new Promise<int>();
            for (int i = 0; i < array.Length; i++)
            {
                int index = i;
                UniTask.Awaiter awaiter = array[i].GetAwaiter();
                awaiter.UnsafeOnCompleted(() =>
                {
                    if (promise.IsCompleted)
                        return;
                    try
                    {
                        awaiter.GetResult();
                        promise.TrySetResult(index);
                    }
                    catch (Exception e)
                    {
                        promise.TrySetException(e);
                    }
                });
            }
            return new UniTask<int>(promise);
        }

        private static UniTask Wait(LoopStage stage, CancellationToken cancellationToken, Func<bool> done)
        {
            var promise = new Promise<bool>();
            if (cancellationToken.IsCancellationRequested)
            {
                promise.TrySetException(new OperationCanceledException(cancellationToken));
                return new UniTask(promise);
            }
            LoopRunner.Add(stage, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetException(new OperationCanceledException(cancellationToken));
                    return false;
                }
                bool finished;
                try
                {
                    finished = done();
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                    return false;
                }
                if (finished)
                    promise.TrySetResult(true);
                return !finished;
            });
            return new UniTask(promise);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Promise<T> promise;
        private readonly T result;

        internal UniTask(Promise<T> promise)
        {
            this.promise = promise;
            result = default;
        }

        /// <summary>
        /// Internal here, whereas UniTask&lt;T&gt; offers a public constructor that takes a ready
        /// result.
        /// </summary>
        internal UniTask(T result)
        {
            promise = null;
            this.result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> self) => new UniTask(self.promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> task;

            internal Awaiter(UniTask<T> task)
            {
                this.task = task;
            }

            public bool IsCompleted => task.promise == null || task.promise.IsCompleted;

            public T GetResult() => task.promise == null ? task.result : task.promise.GetResult();

            public void OnCompleted(Action continuation) => UnsafeOnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation)
            {
                if (task.promise == null)
                    continuation();
                else
                    task.promise.OnCompleted(continuation);
            }
        }
    }

    internal static class TaskState
    {
        /// <summary>Logs an exception nobody awaits, as UniTask does; cancellation is not logged.</summary>
        public static void Report(Exception exception)
        {
            if (exception is OperationCanceledException)
                return;
            Debug.LogException(exception);
        }
    }
}
