/*
 * Keeps the master, BGM and SE volume sliders in step with PlayerPrefs and pushes the saved levels
 * into mixer parameters in decibels. Awake loads the stored values into both the sliders and the
 * mixer. Disabling the object writes the slider values back. The public Set methods drive the
 * mixer without touching PlayerPrefs.
 */
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace JalneNix.Settings
{
    [System.Obsolete("設定ウィンドウのSkeu移行に伴い廃止。UISoundSettingsを参照")]
    public class SoundSettingsManager : MonoBehaviour
    {
        [SerializeField]
        Slider MasterVolumeSlider;
        [SerializeField]
        Slider BGMVolumeSlider;
        [SerializeField]
        Slider SEVolumeSlider;

        [SerializeField]
        AudioMixer Mixer;
        [SerializeField]
        string MasterVolumeParameter;
        [SerializeField]
        string BGMVolumeParameter;
        [SerializeField]
        string SEVolumeParameter;

        void Awake()
        {
            ApplySettingsToVolume();
        }

        /// <summary>
        /// Each key defaults to 1, full volume, when nothing is stored.
        /// </summary>
        private void LoadSettings()
        {
            MasterVolumeSlider.value = PlayerPrefs.GetFloat("Settings.Sound.MasterVolume", 1.0F);
            BGMVolumeSlider.value = PlayerPrefs.GetFloat("Settings.Sound.BGMVolume", 1.0F);
            SEVolumeSlider.value = PlayerPrefs.GetFloat("Settings.Sound.SEVolume", 1.0F);
        }

        private void OnDisable()
        {
            Apply();
        }
        
        public void Apply()
        {
            PlayerPrefs.SetFloat("Settings.Sound.MasterVolume", MasterVolumeSlider.value);
            PlayerPrefs.SetFloat("Settings.Sound.BGMVolume", BGMVolumeSlider.value);
            PlayerPrefs.SetFloat("Settings.Sound.SEVolume", SEVolumeSlider.value);
        }

        public void ApplySettingsToVolume()
        {
            LoadSettings();
            SetMasterVolume(PlayerPrefs.GetFloat("Settings.Sound.MasterVolume", 1.0F));
            SetBGMVolume(PlayerPrefs.GetFloat("Settings.Sound.BGMVolume", 1.0F));
            SetSEVolume(PlayerPrefs.GetFloat("Settings.Sound.SEVolume", 1.0F));
        }

        public void SetMasterVolume(float value)
        {
            SetVolume(Mixer, MasterVolumeParameter, value);
        }

        public void SetBGMVolume(float value)
        {
            SetVolume(Mixer, BGMVolumeParameter, value);
        }

        public void SetSEVolume(float value)
        {
            SetVolume(Mixer, SEVolumeParameter, value);
        }

        /// <summary>
        /// Maps a linear level to decibels as ten times log10 of a mix between 1 and 10^-8. Level 1
        /// gives 0 dB, level 0 gives -80 dB, and level 0.5 gives about -3 dB. The small floor keeps
        /// level 0 from taking the log of zero.
        /// </summary>
        static void SetVolume(AudioMixer mixer, string parameter, float value)
        {
            double AttenuationDB = 0;
            double Minus60dB = System.Math.Pow(10, -80.0F / 10);
            double Volume = System.Math.Log10(value * (1.0F - AttenuationDB) + (1.0F - value) * Minus60dB) * 10.0F;

            mixer.SetFloat(parameter, (float)Volume);
        }
    }
}
