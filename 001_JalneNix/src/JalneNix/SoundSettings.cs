/*
 * Saves master, BGM and SE volumes in PlayerPrefs and applies them as global values of three Wwise
 * RTPCs. Each setter saves first and then applies; each getter reads the saved value or
 * defaultValue, which is 1 unless given. Start applies the saved volumes once through
 * EnsureRestored.
 */
using UnityEngine;
using AK.Wwise;
using Debug = UnityEngine.Debug;

namespace JalneNix
{
    public class SoundSettings : MonoBehaviour
    {
        private static readonly string k_MasterVolume = "JalneNix.SoundSettings.MasterVolume";
        private static readonly string k_BGMVolume = "JalneNix.SoundSettings.BGMVolume";
        private static readonly string k_SEVolume = "JalneNix.SoundSettings.SEVolume";
        
        [SerializeField] private RTPC masterVolumeRtpc;
        [SerializeField] private RTPC bgmVolumeRtpc;
        [SerializeField] private RTPC seVolumeRtpc;

        /// <summary>
        /// Set by EnsureRestored so the restore runs once per instance, even if it is called again.
        /// </summary>
        private bool isRestored = false;

        public void SetMasterVolume(float value)
        {
            SetValue(k_MasterVolume, value);
            masterVolumeRtpc.SetGlobalValue(value);
        }

        /// <summary>
        /// Example: SetBGMVolume(0.5) stores 0.5 under the BGM key, so a later EnsureRestored in a
        /// new instance applies 0.5 instead of 1.
        /// </summary>
        public void SetBGMVolume(float value)
        {
            SetValue(k_BGMVolume, value);
            bgmVolumeRtpc.SetGlobalValue(value);

            Debug.Log($"SetBGMVolume: {value}");
        }

        public void SetSEVolume(float value)
        {
            SetValue(k_SEVolume, value);
            seVolumeRtpc.SetGlobalValue(value);
        }

        public float GetMasterVolume(float defaultValue = 1f)
        {
            return GetValue(k_MasterVolume, defaultValue);
        }

        public float GetBGMVolume(float defaultValue = 1f)
        {
            return GetValue(k_BGMVolume, defaultValue);
        }

        public float GetSEVolume(float defaultValue = 1f)
        {
            return GetValue(k_SEVolume, defaultValue);
        }

        void SetValue(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        private float GetValue(string key, float defaultValue)
        {
            // Returns defaultValue when the key was never saved.
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
        
        void Start()
        {
            EnsureRestored();
        }

        void EnsureRestored()
        {
            if (isRestored) return;
            isRestored = true;

            // With nothing saved, all three RTPCs receive 1.
            masterVolumeRtpc.SetGlobalValue(GetMasterVolume());
            bgmVolumeRtpc.SetGlobalValue(GetBGMVolume());
            seVolumeRtpc.SetGlobalValue(GetSEVolume());
        }
    }
}
