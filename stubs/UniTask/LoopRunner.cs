// Stand-in for UniTask's PlayerLoopHelper: runs per-frame callbacks at a stage of the stand-in frame loop (UniRx uses it too).
using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace Cysharp.Threading.Tasks
{
    /// <summary>The Engine hook events, in the order they are raised inside a frame.</summary>
    internal enum LoopStage
    {
        EarlyUpdate,
        FixedUpdate,
        Update,
        PreLateUpdate,
        PostLateUpdate,
    }

    internal static class LoopRunner
    {
        /// <summary>
        /// Calls tick at each raise of the stage's Engine event, from the next raise on, until it
        /// returns false or throws (logged). A callback added while its stage runs waits for the
        /// next frame. Each callback subscribes itself, so an Engine.Reset that clears the events
        /// drops pending waits; one that does not is noticed by the frame count going back.
        /// </summary>
        public static void Add(LoopStage stage, Func<bool> tick)
        {
            int lastFrame = Engine.FrameCount;
            Action handler = null;
            handler = () =>
            {
                bool keep = false;
                if (Engine.FrameCount >= lastFrame)
                {
                    lastFrame = Engine.FrameCount;
                    try
                    {
                        keep = tick();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (!keep)
                    Subscribe(stage, handler, false);
            };
            Subscribe(stage, handler, true);
        }

        public static LoopStage ToStage(PlayerLoopTiming timing)
        {
            switch (timing)
            {
                case PlayerLoopTiming.FixedUpdate: return LoopStage.FixedUpdate;
                case PlayerLoopTiming.PreLateUpdate: return LoopStage.PreLateUpdate;
                default: return LoopStage.Update;
            }
        }

        private static void Subscribe(LoopStage stage, Action handler, bool add)
        {
            switch (stage)
            {
                case LoopStage.EarlyUpdate:
                    if (add) Engine.EarlyUpdate += handler; else Engine.EarlyUpdate -= handler;
                    break;
                case LoopStage.FixedUpdate:
                    if (add) Engine.FixedUpdate += handler; else Engine.FixedUpdate -= handler;
                    break;
                case LoopStage.Update:
                    if (add) Engine.PreUpdate += handler; else Engine.PreUpdate -= handler;
                    break;
                case LoopStage.PreLateUpdate:
                    if (add) Engine.PreLateUpdate += handler; else Engine.PreLateUpdate -= handler;
                    break;
                default:
                    if (add) Engine.PostLateUpdate += handler; else Engine.PostLateUpdate -= handler;
                    break;
            }
        }
    }
}
