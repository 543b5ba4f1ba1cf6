// Stand-in for UniTask's coroutine runner behind awaiting an IEnumerator (UniRx's FromCoroutine uses it too).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Steps a coroutine as Unity does for null (next step), a nested IEnumerator (run inside,
    /// CustomYieldInstruction included) and an AsyncOperation (until done); other yields wait one step.
    /// </summary>
    internal sealed class EnumeratorStepper
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private AsyncOperation waiting;

        public EnumeratorStepper(IEnumerator routine)
        {
            stack.Push(routine);
        }

        /// <summary>Runs up to the next wait; false once the coroutine has ended. Exceptions pass through.</summary>
        public bool MoveNext()
        {
            if (waiting != null)
            {
                if (!waiting.isDone)
                    return true;
                waiting = null;
            }
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case AsyncOperation operation when operation.isDone:
                        continue;
                    case AsyncOperation operation:
                        waiting = operation;
                        return true;
                    default:
                        return true;
                }
            }
            return false;
        }
    }

    public static class EnumeratorAsyncExtensions
    {
        /// <summary>Runs the coroutine now up to its first wait, then once per Update; ends when it does.</summary>
        public static UniTask.Awaiter GetAwaiter<T>(this T enumerator) where T : IEnumerator
        {
            var stepper = new EnumeratorStepper(enumerator);
            var promise = new Promise<bool>();
            System.Func<bool> step = () =>
            {
                try
                {
                    if (stepper.MoveNext())
                        return true;
                    promise.TrySetResult(true);
                }
                catch (System.Exception e)
                {
                    promise.TrySetException(e);
                }
                return false;
            };
            if (step())
                LoopRunner.Add(LoopStage.Update, step);
            return new UniTask(promise).GetAwaiter();
        }
    }
}
