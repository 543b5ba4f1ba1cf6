// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices) and UniTaskVoid.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Fire-and-forget result of an async UniTaskVoid method; its exceptions are logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>
    /// Boxes the state machine at its first await that does not complete at once. The runner is
    /// stored in the builder before the copy, so the boxed copy reuses it for later awaits.
    /// </summary>
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public StateMachineRunner()
        {
            MoveNext = () => StateMachine.MoveNext();
        }

        public Action MoveNext { get; }

        public static void Await<TAwaiter>(ref Action runner, ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
        {
            if (runner == null)
            {
                var box = new StateMachineRunner<TStateMachine>();
                runner = box.MoveNext;
                box.StateMachine = stateMachine;
            }
            awaiter.OnCompleted(runner);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise<bool> promise;
        private Action runner;
        private bool completed;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => completed && promise == null ? UniTask.CompletedTask : new UniTask(promise ??= new Promise<bool>());

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            completed = true;
            promise?.TrySetResult(true);
        }

        public void SetException(Exception exception) => (promise ??= new Promise<bool>()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<bool>();
            StateMachineRunner<TStateMachine>.Await(ref runner, ref awaiter, ref stateMachine);
        }

        /// <summary>
        /// UniTask's builders hand the continuation to awaiter.UnsafeOnCompleted; this one, like
        /// the generic and void builders below, calls OnCompleted instead. Awaiters whose
        /// OnCompleted flows ExecutionContext, as Task's awaiters do, therefore flow it here.
        /// </summary>
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> promise;
        private Action runner;
        private bool completed;
        private T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => completed && promise == null ? new UniTask<T>(result) : new UniTask<T>(promise ??= new Promise<T>());

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T value)
        {
            completed = true;
            result = value;
            promise?.TrySetResult(value);
        }

        public void SetException(Exception exception) => (promise ??= new Promise<T>()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            StateMachineRunner<TStateMachine>.Await(ref runner, ref awaiter, ref stateMachine);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>An exception ends the method and is logged (cancellation is not).</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action runner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception) => TaskState.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => StateMachineRunner<TStateMachine>.Await(ref runner, ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => StateMachineRunner<TStateMachine>.Await(ref runner, ref awaiter, ref stateMachine);
    }
}
