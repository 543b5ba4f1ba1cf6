/*
 * Exposes a mixer asset set in the inspector and reached through the main system; Instance is null
 * when no main system exists.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace JalneNix.Audio
{
    public class MainSystemAudioMixerHost : MonoBehaviour
    {
        [SerializeField]
        AudioMixer _Main;

        public static MainSystemAudioMixerHost Instance => MainSystem.Instance?.MainSystemAudioMixerHost;

        public AudioMixer Main => _Main;

        void Start()
        {
        
        }
    }
}
