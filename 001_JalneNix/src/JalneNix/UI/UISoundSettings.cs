/*
 * Binds the master, BGM and SE volume sliders to a SoundSettings object. The values are loaded
 * into the sliders in Awake, and each later slider change is written back.
 */
using JalneNix.Sound;
using JalneNix.UI.Skeu;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UISoundSettings : MonoBehaviour
    {
        [SerializeField] private SoundSettings soundSettings;
        [SerializeField] private SkeuMenuItemVolume masterVolumeSlider;
        [SerializeField] private SkeuMenuItemVolume bgmVolumeSlider;
        [SerializeField] private SkeuMenuItemVolume seVolumeSlider;


        private void Awake()
        {
            // Loading runs in Awake, before the Start subscriptions exist, so these assignments
            // happen before any handler is attached.
            LoadSettings();
        }

        private void Start()
        {
            // Each slider forwards its value to its own channel setter, and each subscription ends
            // with this object.
            masterVolumeSlider
                .OnValueChanged
                .Subscribe(v =>
                {
                    soundSettings.SetMasterVolume(v);
                })
                .AddTo(this);
            bgmVolumeSlider
                .OnValueChanged
                .Subscribe(v =>
                {
                    soundSettings.SetBGMVolume(v);
                })
                .AddTo(this);
            seVolumeSlider
                .OnValueChanged
                .Subscribe(v =>
                {
                    soundSettings.SetSEVolume(v);
                })
                .AddTo(this);
        }

        private void LoadSettings()
        {
            masterVolumeSlider.Volume = soundSettings.GetMasterVolume();
            bgmVolumeSlider.Volume = soundSettings.GetBGMVolume();
            seVolumeSlider.Volume = soundSettings.GetSEVolume();
        }
    }
}
