/*
 * Extension methods that pick Unity's scaled or unscaled clock for an UpdateMode: Scaled returns
 * Time.deltaTime or Time.time, Unscaled returns the unscaled versions, and any other value throws
 * ArgumentOutOfRangeException. Scaled values stop advancing while Time.timeScale is 0; unscaled
 * ones keep running.
 */
using System;
using UnityEngine;

namespace JalneNix
{
    public static class UpdateModeUtility
    {
        public static float GetDeltaTime(this UpdateMode updateMode)
        {
            switch (updateMode)
            {
                case UpdateMode.Scaled:
                    return Time.deltaTime;

                case UpdateMode.Unscaled:
                    return Time.unscaledDeltaTime;

                default:
                    throw new ArgumentOutOfRangeException(nameof(updateMode), updateMode, null);
            }
        }
        
        public static float GetTime(this UpdateMode updateMode)
        {
            switch (updateMode)
            {
                case UpdateMode.Scaled:
                    return Time.time;

                case UpdateMode.Unscaled:
                    return Time.unscaledTime;

                default:
                    throw new ArgumentOutOfRangeException(nameof(updateMode), updateMode, null);
            }
        }
    }
}
