// Stand-in for UniRx.Observable (factories and operators) and UniRx.ObservableExtensions (Subscribe): operators hand on to System.Reactive, time and frames run on the stand-in loop.
using System;
using System.Collections;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.StandIn;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        /// <summary>The frame's number of updates since subscribing, from the next frame's Update on.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return OnLoop<long>(LoopStage.Update, observer =>
            {
                int start = Engine.FrameCount;
                long count = 0;
                return () =>
                {
                    if (Engine.FrameCount != start)
                        observer.OnNext(count++);
                    return true;
                };
            });
        }

        /// <summary>A value before each LateUpdate, from the current frame on.</summary>
        public static IObservable<long> EveryLateUpdate()
        {
            return OnLoop<long>(LoopStage.PreLateUpdate, observer =>
            {
                long count = 0;
                return () =>
                {
                    observer.OnNext(count++);
                    return true;
                };
            });
        }

        /// <summary>One value in the next frame (at Update, or at the end of the frame), then completion.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            LoopStage stage = frameCountType == FrameCountType.EndOfFrame ? LoopStage.PostLateUpdate : LoopStage.Update;
            return OnLoop<Unit>(stage, observer =>
            {
                int start = Engine.FrameCount;
                return () =>
                {
                    if (Engine.FrameCount == start)
                        return true;
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return false;
                };
            });
        }

        /// <summary>0 once the due time has passed on the scheduler's clock (counted from the next frame), then completion.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
        {
            return OnLoop<long>(LoopStage.Update, observer =>
            {
                Func<bool> due = Elapsed(dueTime, scheduler);
                return () =>
                {
                    if (!due())
                        return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                };
            });
        }

        /// <summary>0, 1, 2... once per period on the scheduler's clock.</summary>
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler)
        {
            return OnLoop<long>(LoopStage.Update, observer =>
            {
                Func<bool> due = Elapsed(period, scheduler);
                long count = 0;
                return () =>
                {
                    if (due())
                        observer.OnNext(count++);
                    return true;
                };
            });
        }

        /// <summary>Starts the coroutine on subscribe and steps it each Update; one value and completion at its end.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Rx.Create<Unit>(observer =>
            {
                var disposed = new BooleanDisposable();
                // UniRx starts the coroutine with Unity's StartCoroutine, so a yield such as
                // WaitForSeconds really waits; in this stub the stepper waits a single Update for
                // it.
                var stepper = new EnumeratorStepper(coroutine());
                Func<bool> step = () =>
                {
                    if (disposed.IsDisposed)
                        return false;
                    try
                    {
                        if (stepper.MoveNext())
                            return true;
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return false;
                    }
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return false;
                };
                if (step())
                    LoopRunner.Add(LoopStage.Update, step);
                return disposed;
            });
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(ImmediateScheduler.Instance, sources);

        public static IObservable<T> Never<T>() => Rx.Never<T>();

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator) => Rx.Scan(source, accumulator);

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        /// <summary>The first value as a stream; an empty source ends with an error.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) => new ReactiveProperty<T>(source);

        /// <summary>A coroutine step that waits until the source ends; its error is thrown.</summary>
        public static IEnumerator ToYieldInstruction<T>(this IObservable<T> source) => new ObservableYieldInstruction<T>(source);

        public static IObservable<Unit> OnClickAsObservable(this UnityEngine.UI.Button button)
        {
            return Rx.Create<Unit>(observer =>
            {
                UnityEngine.Events.UnityAction call = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(call);
                return System.Reactive.Disposables.Disposable.Create(() => button.onClick.RemoveListener(call));
            });
        }

        /// <summary>Subscribing registers a tick at the stage; disposing ends it.</summary>
        private static IObservable<T> OnLoop<T>(LoopStage stage, Func<IObserver<T>, Func<bool>> start)
        {
            return Rx.Create<T>(observer =>
            {
                var disposed = new BooleanDisposable();
                Func<bool> tick = start(observer);
                LoopRunner.Add(stage, () => !disposed.IsDisposed && tick());
                return disposed;
            });
        }

        /// <summary>True once the span has passed, counting each Update after the current frame; restarts after.</summary>
        private static Func<bool> Elapsed(TimeSpan span, IScheduler scheduler)
        {
            bool unscaled = scheduler is Scheduler.MainThreadScheduler s && s.IgnoreTimeScale;
            int start = Engine.FrameCount;
            double seconds = span.TotalSeconds;
            double elapsed = 0d;
            return () =>
            {
                if (Engine.FrameCount == start)
                    return false;
                elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                if (elapsed < seconds - 1e-6)
                    return false;
                elapsed -= seconds;
                return true;
            };
        }

        private sealed class ObservableYieldInstruction<T> : IEnumerator
        {
            private bool done;
            private Exception error;

            public ObservableYieldInstruction(IObservable<T> source)
            {
                System.ObservableExtensions.Subscribe(source, _ => { }, e =>
                {
                    error = e;
                    done = true;
                }, () => done = true);
            }

            public object Current => null;

            public bool MoveNext()
            {
                if (error != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                return !done;
            }

            public void Reset()
            {
            }
        }
    }

    public static class ObservableExtensions
    {
        /// <summary>An error with no handler is thrown, as in UniRx.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
            => System.ObservableExtensions.Subscribe(source, onNext, onCompleted);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
            => System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }
}
