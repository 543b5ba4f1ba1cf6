/*
 * Fades one area's environment in or out. VolumeUp and VolumeDown flip the area's switchables,
 * then a coroutine ramps a volume between 0 and 1, pushing it each frame to a post-processing
 * volume and to every EnvironmentVolumable. VolumeUp also sets the area's BGM and environment
 * effect states and transitions the audio mixer to a named snapshot. VolumeState records whether a
 * ramp is running, so a new call can stop the previous ramp before starting its own.
 */
using System;
using System.Collections;
using AK.Wwise;
using JalneNix.Audio;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;

namespace JalneNix.Environment
{
    public class AreaEnvironment : MonoBehaviour
    {
        /// <summary>
        /// Up and Down mean a ramp coroutine is in progress; Inactive and Active are the resting
        /// states.
        /// </summary>
        private enum VolumeStateType
        {
            Inactive,
            Up,
            Active,
            Down
        }

        private VolumeStateType VolumeState = VolumeStateType.Inactive;
        public float volume { get; private set; }

        [SerializeField] private string SnapshotName;

        private AudioMixerSnapshot Snapshot;

        [SerializeField] private PPSVolumeController PPSVolume;

        [SerializeField] private EnvironmentVolumable[] Volumables;

        [SerializeField] private EnvironmentSwitchable[] switchables;

        [SerializeField] private State stBgm;
        [SerializeField] private State stEnvironment;

        public void VolumeUp(float delay, float duration)
        {
            // Stops a running ramp so two coroutines never write volume at once. The new ramp
            // continues from the current volume rather than from 0 or 1.
            switch (VolumeState)
            {
                case VolumeStateType.Up:
                case VolumeStateType.Down:
                    StopCoroutine(CurrentVolumeCoroutine);
                    break;
            }

            VolumeState = VolumeStateType.Up;

            if (switchables != null)
            {
                foreach (var switchable in switchables)
                {
                    if (switchable) switchable.Switch(true);
                }
            }

            // An invalid state is passed to the BGM system as null.
            var actualStBgm = !stBgm.IsValid() ? null : stBgm;
            SubsystemManager.GetSystem<BGMSystem>().SetBGM<AreaBGMLayer>(actualStBgm, BGMLayerPostBehavior.None);
            SubsystemManager.GetSystem<EnvironmentEffectSystem>().Set(stEnvironment);
            
            CurrentVolumeCoroutine = InternalVolumeUp(delay, duration);
            StartCoroutine(CurrentVolumeCoroutine);
        }

        public void VolumeDown(float delay, float duration)
        {
            switch (VolumeState)
            {
                case VolumeStateType.Up:
                case VolumeStateType.Down:
                    StopCoroutine(CurrentVolumeCoroutine);
                    break;
            }

            VolumeState = VolumeStateType.Down;

            if (switchables != null)
            {
                foreach (var switchable in switchables)
                {
                    if (switchable) switchable.Switch(false);
                }
            }
            
            CurrentVolumeCoroutine = InternalVolumeDown(delay, duration);
            StartCoroutine(CurrentVolumeCoroutine);
        }

        private IEnumerator CurrentVolumeCoroutine;
        private float volumeTimer;

        private IEnumerator InternalVolumeUp(float delay, float duration)
        {
            yield return new WaitForSeconds(delay);

            // The snapshot is looked up only after the delay, on first use, and then cached.
            if (!Snapshot && !string.IsNullOrEmpty(SnapshotName))
            {
                Snapshot = MainSystemAudioMixerHost.Instance.Main.FindSnapshot(SnapshotName);
            }

            if (Snapshot)
            {
                Snapshot.TransitionTo(duration);
            }

            volumeTimer = Time.time;

            while (volume < 1f)
            {
                // Each frame adds frame time divided by duration. For example, duration 1.5 at 60
                // fps adds about 0.011 per frame and reaches 1 after about 90 frames. A zero
                // duration gives infinity, which clamps to 1 at once, and a NaN step jumps a full
                // 1.
                var delta = (Time.deltaTime * (1 / duration));
                volume += float.IsNaN(delta) ? 1f : delta;
                volume = Mathf.Clamp01(volume);
                ApplyVolume();
                yield return null;
            }

            // Sets the exact end value and applies it, then enters the resting state so later
            // calls do not try to stop a finished coroutine.
            volume = 1f;
            ApplyVolume();
            VolumeState = VolumeStateType.Active;
        }

        private IEnumerator InternalVolumeDown(float delay, float duration)
        {
            yield return new WaitForSeconds(delay);

            volumeTimer = Time.time;

            while (volume > 0f)
            {
                var delta = (Time.deltaTime * (1 / duration));
                volume -= float.IsNaN(delta) ? 1f : delta;
                volume = Mathf.Clamp01(volume);
                ApplyVolume();
                yield return null;
            }

            volume = 0f;
            ApplyVolume();
            VolumeState = VolumeStateType.Inactive;
        }

        private void ApplyVolume()
        {
            if (PPSVolume)
            {
                PPSVolume.Volume = volume;
            }

            // Volumables receive the same value as the post-processing weight.
            if (Volumables == null) return;
            foreach (var volumable in Volumables)
            {
                volumable.Volume = volume;
            }
        }

        /// <summary>
        /// Every area starts silent; its volume rises only through VolumeUp.
        /// </summary>
        private void Start()
        {
            volume = 0f;
            ApplyVolume();
        }

        private void Update()
        {
        }
    }
}
