/*
 * Smooths a value toward a target for float, Vector2 and Color, independent of frame rate. Each
 * variant turns a per-frame factor t, tuned for 60 frames per second, into the factor for the
 * current frame's length, then calls the matching Unity Lerp. The Scaled forms use Time.deltaTime,
 * the Unscaled forms use Time.unscaledDeltaTime, and Lerp picks one by UpdateMode.
 */
using UnityEngine;

namespace Seldemex.Utilities
{
    public static class Math
    {
        public static float ScaledLerp(float a, float b, float t)
        {
            // The factor is 1 - (1 - t)^(60·dt). At 60 fps the exponent is 1 and the factor is t.
            // At 30 fps with t = 0.1 it is 1 - 0.9² = 0.19, the same as two 60 fps steps. When
            // timeScale is 0, deltaTime is 0, the factor is 0 and the value does not move.
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.deltaTime);
            return Mathf.Lerp(a, b, timeAdjustFactor);
        }

        public static float UnscaledLerp(float a, float b, float t)
        {
            // unscaledDeltaTime ignores Time.timeScale, so this form keeps moving while the game
            // is paused.
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.unscaledDeltaTime);
            return Mathf.Lerp(a, b, timeAdjustFactor);
        }

        public static float Lerp(float a, float b, float t, UpdateMode updateMode)
        {
            switch (updateMode)
            {
                case UpdateMode.Scaled: return ScaledLerp(a, b, t);
                case UpdateMode.Unscaled: return UnscaledLerp(a, b, t);
                // Any value outside the two enum members throws.
                default: throw new System.ArgumentOutOfRangeException();
            }
        }

        public static Vector2 ScaledLerp(Vector2 a, Vector2 b, float t)
        {
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.deltaTime);
            return Vector2.Lerp(a, b, timeAdjustFactor);
        }

        public static Vector2 UnscaledLerp(Vector2 a, Vector2 b, float t)
        {
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.unscaledDeltaTime);
            return Vector2.Lerp(a, b, timeAdjustFactor);
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t, UpdateMode updateMode)
        {
            switch (updateMode)
            {
                case UpdateMode.Scaled: return ScaledLerp(a, b, t);
                case UpdateMode.Unscaled: return UnscaledLerp(a, b, t);
                default: throw new System.ArgumentOutOfRangeException();
            }
        }

        public enum UpdateMode
        {
            Scaled,
            Unscaled
        }

        public static Color ScaledLerp(Color a, Color b, float t)
        {
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.deltaTime);
            return Color.Lerp(a, b, timeAdjustFactor);
        }

        public static Color UnscaledLerp(Color a, Color b, float t)
        {
            var timeAdjustFactor = 1f - Mathf.Pow(1f - t, 60f * Time.unscaledDeltaTime);
            return Color.Lerp(a, b, timeAdjustFactor);
        }

        public static Color Lerp(Color a, Color b, float t, UpdateMode updateMode)
        {
            switch (updateMode)
            {
                case UpdateMode.Scaled: return ScaledLerp(a, b, t);
                case UpdateMode.Unscaled: return UnscaledLerp(a, b, t);
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
