/*
 * Exposes an AudioSource's loudness as a Volume relative to its inspector volume, routed to a
 * named mixer group. When Unity audio is active, Initialize captures that volume, silences the
 * source and starts playback. Volume writes before initialization are ignored.
 */
using JalneNix.Environment;
using UnityEngine.Audio;
using Cysharp.Threading.Tasks;
using UnityEngine;
using JalneNix;
using JalneNix.Audio;
using System.Linq;

public class EnvironmentVolumableAudioSource : EnvironmentVolumable, IInitializable
{
    [SerializeField] private AudioSource Target;
    [SerializeField] private string AudioGroupPath = "Master/BGM";
    private float DefaultVolume;
    bool IsInitiaized { get; set; }

    public override float Volume
    {
        get
        {
            // Ratio to the captured volume; e.g. 0.4 against a default of 0.8 reads as 0.5.
            return Target.volume / DefaultVolume;
        }
        set
        {
            if (!IsInitiaized) return;
            Target.volume = value * DefaultVolume;
        }
    }

    public async UniTask Initialize()
    {
        if (IsInitiaized) return;
        // Set before the audio check, so any later call returns at once.
        IsInitiaized = true;
        
        if (!AudioUtility.IsUnityAudio) return;

        AudioMixerGroup Group = MainSystemAudioMixerHost.Instance.Main.FindMatchingGroups(AudioGroupPath).FirstOrDefault();
        if (Group)
        {
            Target.outputAudioMixerGroup = Group;
        }
        else
        {
            Debug.LogError("AudioMixerGroup " + AudioGroupPath + " was not found.");
        }

        DefaultVolume = Target.volume;
        Target.volume = 0;
        
        Target.Play();
    }


}
