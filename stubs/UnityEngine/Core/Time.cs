// Stand-in for UnityEngine.Time: virtual clock, 1/60 s per frame scaled by timeScale.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every clock, realtimeSinceStartup included, moves only when BeginFrame runs, unlike Unity's
    /// wall-clock realtime, and the stage field picks whether readers see frame or fixed-step
    /// values.
    /// </summary>
    public static class Time
    {
        internal enum Stage
        {
            Idle,
            Early,
            Fixed,
            Late
        }

        internal const float FrameLength = 1f / 60f;

        internal static Stage s_Stage;
        private static double s_Time, s_UnscaledTime, s_FixedTime, s_FixedUnscaledTime, s_LevelLoadTime;
        private static float s_DeltaTime, s_UnscaledDeltaTime;
        // Counts from the process start: Reset does not turn it back (static state that outlives a
        // Reset, as the save queue's records, keeps aging).
        private static double s_Realtime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Stored but never read in this stub, unlike Unity, where a nonzero value makes each frame
        /// advance time by 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }

        public static bool inFixedTimeStep => s_Stage == Stage.Fixed;
        public static float time => inFixedTimeStep ? (float)s_FixedTime : (float)s_Time;
        public static double timeAsDouble => inFixedTimeStep ? s_FixedTime : s_Time;
        public static float unscaledTime => inFixedTimeStep ? (float)s_FixedUnscaledTime : (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => inFixedTimeStep ? fixedUnscaledDeltaTime : s_UnscaledDeltaTime;
        /// <summary>
        /// Gives the unsmoothed frame delta, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;
        public static float fixedTime => (float)s_FixedTime;
        public static float fixedUnscaledTime => (float)s_FixedUnscaledTime;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static double realtimeSinceStartupAsDouble => s_Realtime;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);

        internal static void Reset()
        {
            s_Stage = Stage.Idle;
            s_Time = s_UnscaledTime = s_FixedTime = s_FixedUnscaledTime = s_LevelLoadTime = 0d;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = FrameLength;
            maximumDeltaTime = 1f / 3f;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            s_UnscaledDeltaTime = FrameLength;
            s_DeltaTime = FrameLength * Math.Max(0f, timeScale);
            s_UnscaledTime += s_UnscaledDeltaTime;
            s_Realtime += s_UnscaledDeltaTime;
            s_Time += s_DeltaTime;
            s_Stage = Stage.Early;
        }

        // Fixed steps due so that fixedTime catches up with time (one per frame at timeScale 1, none while paused).
        internal static int FixedStepsThisFrame()
        {
            if (fixedDeltaTime <= 0f) return 0;
            double target = s_Time + 1e-6;
            int steps = (int)Math.Floor((target - s_FixedTime) / fixedDeltaTime);
            int max = Math.Max(1, (int)Math.Ceiling(maximumDeltaTime / fixedDeltaTime));
            if (steps > max)
            {
                s_FixedTime = s_Time - max * fixedDeltaTime;
                steps = max;
            }
            return Math.Max(0, steps);
        }

        internal static void BeginFixedStep()
        {
            s_FixedTime += fixedDeltaTime;
            s_FixedUnscaledTime = s_UnscaledTime;
            s_Stage = Stage.Fixed;
        }

        internal static void EndFixedStep() => s_Stage = Stage.Early;

        internal static void EndFixedSteps() => s_Stage = Stage.Late;

        internal static void EndFrame() => s_Stage = Stage.Idle;

        internal static void MarkLevelLoad() => s_LevelLoadTime = s_Time;
    }
}
