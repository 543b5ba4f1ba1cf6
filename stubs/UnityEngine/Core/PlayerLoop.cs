// Stand-in for UnityEngine.LowLevel (player loop) and the UnityEngine.PlayerLoop marker types.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public IntPtr updateFunction;
        public IntPtr loopConditionFunction;

        public override string ToString() => type?.Name;
    }

    public static class PlayerLoop
    {
        private static PlayerLoopSystem s_Current = GetDefaultPlayerLoop();

        // A copy: callers edit it and hand it back with SetPlayerLoop.
        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(s_Current);

        internal static PlayerLoopSystem Current => s_Current;

        private static PlayerLoopSystem Copy(PlayerLoopSystem system)
        {
            if (system.subSystemList == null) return system;
            var subs = new PlayerLoopSystem[system.subSystemList.Length];
            for (int i = 0; i < subs.Length; i++) subs[i] = Copy(system.subSystemList[i]);
            system.subSystemList = subs;
            return system;
        }

        public static void SetPlayerLoop(PlayerLoopSystem loop) => s_Current = loop;

        /// <summary>
        /// The default loop has seven stages, each with one to four marker subsystems and no update
        /// functions set; Unity's default loop lists many more native systems in each stage.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem
        {
            subSystemList = new[]
            {
                Stage(typeof(UnityEngine.PlayerLoop.Initialization), typeof(UnityEngine.PlayerLoop.Initialization.PlayerUpdateTime)),
                Stage(typeof(UnityEngine.PlayerLoop.EarlyUpdate), typeof(UnityEngine.PlayerLoop.EarlyUpdate.ScriptRunDelayedStartupFrame)),
                Stage(typeof(UnityEngine.PlayerLoop.FixedUpdate),
                    typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate),
                    typeof(UnityEngine.PlayerLoop.FixedUpdate.Physics2DFixedUpdate),
                    typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)),
                Stage(typeof(UnityEngine.PlayerLoop.PreUpdate), typeof(UnityEngine.PlayerLoop.PreUpdate.Physics2DUpdate)),
                Stage(typeof(UnityEngine.PlayerLoop.Update),
                    typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate),
                    typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate),
                    typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks),
                    typeof(UnityEngine.PlayerLoop.Update.DirectorUpdate)),
                Stage(typeof(UnityEngine.PlayerLoop.PreLateUpdate), typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)),
                Stage(typeof(UnityEngine.PlayerLoop.PostLateUpdate), typeof(UnityEngine.PlayerLoop.PostLateUpdate.FinishFrameRendering)),
            }
        };

        private static PlayerLoopSystem Stage(Type type, params Type[] markers)
        {
            var subs = new PlayerLoopSystem[markers.Length];
            for (int i = 0; i < markers.Length; i++) subs[i] = new PlayerLoopSystem { type = markers[i] };
            return new PlayerLoopSystem { type = type, subSystemList = subs };
        }

        internal static void Reset() => s_Current = GetDefaultPlayerLoop();
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization
    {
        public struct PlayerUpdateTime { }
    }

    public struct EarlyUpdate
    {
        public struct ScriptRunDelayedStartupFrame { }
    }

    public struct FixedUpdate
    {
        public struct ScriptRunBehaviourFixedUpdate { }
        public struct Physics2DFixedUpdate { }
        public struct ScriptRunDelayedFixedFrameRate { }
    }

    public struct PreUpdate
    {
        public struct Physics2DUpdate { }
    }

    public struct Update
    {
        public struct ScriptRunBehaviourUpdate { }
        public struct ScriptRunDelayedDynamicFrameRate { }
        public struct ScriptRunDelayedTasks { }
        public struct DirectorUpdate { }
    }

    public struct PreLateUpdate
    {
        public struct ScriptRunBehaviourLateUpdate { }
    }

    public struct PostLateUpdate
    {
        public struct FinishFrameRendering { }
    }
}
