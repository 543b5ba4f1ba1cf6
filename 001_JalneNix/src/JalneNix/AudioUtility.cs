/*
 * Caches, on first read, whether AudioSettings.outputSampleRate is above zero; later reads return
 * that cached result even if the rate changes.
 */
using UnityEngine;

namespace JalneNix
{
    public static class AudioUtility
    {
        private static bool? isUnityAudio;

        public static bool IsUnityAudio
        {
            get
            {
                if (!isUnityAudio.HasValue)
                {
                    isUnityAudio = AudioSettings.outputSampleRate > 0;
                }

                return isUnityAudio.Value;
            }
        }
    }
}
