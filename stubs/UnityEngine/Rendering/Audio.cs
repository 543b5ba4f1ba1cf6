// Stand-in for UnityEngine.AudioSource, AudioClip, AudioSettings and UnityEngine.Audio (AudioMixer, groups, snapshots): values kept, nothing heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
    }

    public static class AudioSettings
    {
        // Unity audio is on, at the usual device rate.
        public static int outputSampleRate => 48000;
    }

    public class AudioSource : Behaviour
    {
        [System.NonSerialized] private bool playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playing from Play (with a clip) until Stop; nothing ends on its own.
        public bool isPlaying => playing && isActiveAndEnabled;

        public void Play() => playing = clip != null;

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        // The stand-in mixer holds whatever group or snapshot is asked for (made on first request).
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!groups.TryGetValue(subPath, out var group))
            {
                group = new AudioMixerGroup { name = subPath.Substring(subPath.LastIndexOf('/') + 1) };
                groups.Add(subPath, group);
            }
            return new[] { group };
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!snapshots.TryGetValue(name, out var snapshot))
            {
                snapshot = new AudioMixerSnapshot { name = name };
                snapshots.Add(name, snapshot);
            }
            return snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
