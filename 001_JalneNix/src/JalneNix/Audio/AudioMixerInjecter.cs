/*
 * Routes an AudioSource into a group of the main audio mixer, found by GroupPath, when Unity audio
 * is in use. Start falls back to the AudioSource on the same object and tries at once. Update
 * retries each frame while Unity audio is not in use, because that check returns before the flag
 * is set.
 */
using System.Linq;
using UnityEngine;

namespace JalneNix.Audio
{
    public class AudioMixerInjecter : MonoBehaviour
    {
        [SerializeField]
        AudioSource Target;

        [SerializeField]
        string GroupPath;
        bool injected;

        // Start is called before the first frame update
        void Start()
        {
            if (!Target) Target = GetComponent<AudioSource>();
            Inject();
        }
        
        void Update()
        {
            if (!injected)
            {
                Inject();
            }
        }

        void Inject()
        {
            if (!AudioUtility.IsUnityAudio) return;
            if (injected) return;
            // The flag is set before the target and host checks, so a missing source or host ends
            // the attempt with no retry.
            injected = true;

            if (Target && MainSystemAudioMixerHost.Instance)
            {
                Target.outputAudioMixerGroup = MainSystemAudioMixerHost.Instance.Main.FindMatchingGroups(GroupPath)
                    .FirstOrDefault();

                if (!Target.outputAudioMixerGroup)
                {
                    UnityEngine.Debug.LogWarning(
                        $"AudioMixerInjector: AudioMixerGroup \"{GroupPath}\" was not found.",
                        this);
                }
            }
        }
    }
}
