// Stand-in for UnityEngine coroutines and yield instructions, resumed by the stand-in frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_StopOnDeactivate;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ReadyFrame;
        internal float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }

        public override void Reset() => m_WaitUntil = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        // Work done when the operation activates (scene load/unload); run by the frame loop.
        internal Action m_Activate;
        internal int m_StartFrame;

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            var handlers = m_Completed;
            m_Completed = null;
            if (handlers == null) return;
            try
            {
                handlers(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        public enum Timing
        {
            FixedUpdate,
            Update,
            EndOfFrame
        }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        public static void Clear() => s_Running.Clear();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName, bool stopOnDeactivate = true)
        {
            if (stopOnDeactivate && !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName, m_StopOnDeactivate = stopOnDeactivate };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Owner == (object)owner && !co.m_Done && match(co)) Finish(co);
            }
        }

        // Stops the owner's coroutines; Invoke timers only when the owner is destroyed.
        public static void StopOwner(MonoBehaviour owner, bool destroyed)
        {
            Stop(owner, co => destroyed || co.m_StopOnDeactivate);
        }

        public static bool IsRunning(MonoBehaviour owner, string methodName)
        {
            foreach (var co in s_Running)
            {
                if (co.m_Owner == (object)owner && !co.m_Done && co.m_MethodName == methodName) return true;
            }
            return false;
        }

        // Resumes the coroutines whose wait ends at this point of the frame.
        public static void Resume(Timing timing)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (!co.m_Done && IsReady(co, timing)) Advance(co);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        private static bool IsReady(Coroutine co, Timing timing)
        {
            switch (co.m_Wait)
            {
                case WaitForFixedUpdate _:
                    return timing == Timing.FixedUpdate && Time.frameCount >= co.m_ReadyFrame;
                case WaitForEndOfFrame _:
                    return timing == Timing.EndOfFrame && Time.frameCount >= co.m_ReadyFrame;
                case WaitForSeconds _:
                    return timing == Timing.Update && Time.frameCount >= co.m_ReadyFrame && Time.time >= co.m_WaitUntil;
                case Coroutine other:
                    return timing == Timing.Update && other.m_Done;
                case AsyncOperation op:
                    return timing == Timing.Update && op.isDone;
                default:
                    return timing == Timing.Update && Time.frameCount >= co.m_ReadyFrame;
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                Wait(co, current);
                return;
            }
        }

        private static void Wait(Coroutine co, object current)
        {
            co.m_Wait = current;
            bool beforeFixedEnd = Engine.InStep && Time.s_Stage <= Time.Stage.Fixed;
            bool beforeFrameEnd = Engine.InStep;
            switch (current)
            {
                case WaitForFixedUpdate _:
                    co.m_ReadyFrame = beforeFixedEnd ? Time.frameCount : Time.frameCount + 1;
                    break;
                case WaitForEndOfFrame _:
                    co.m_ReadyFrame = beforeFrameEnd ? Time.frameCount : Time.frameCount + 1;
                    break;
                case WaitForSeconds w:
                    co.m_ReadyFrame = Time.frameCount + 1;
                    co.m_WaitUntil = Time.time + w.m_Seconds;
                    break;
                default:
                    co.m_ReadyFrame = Time.frameCount + 1;
                    break;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            co.m_Wait = null;
            foreach (var waiter in s_Running.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == co) Advance(waiter);
            }
        }
    }
}
