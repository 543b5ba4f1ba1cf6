/*
 * Starts an AudioSource and ramps its volume linearly from zero up to the level it had at Start,
 * over Duration seconds. If PlayOnAwake is set, it starts playing as soon as Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalneNix.Sound
{
    public class AudioSourceFadeIn : MonoBehaviour
    {
        [SerializeField]
        AudioSource Target;
        [SerializeField]
        bool PlayOnAwake;
        [SerializeField]
        float Duration;

        float defaultVolume;

        public void Play()
        {
            StartCoroutine(FadeIn(Duration));
            Target.Play();
        }

        IEnumerator FadeIn(float duration)
        {
            var time = Time.time;
            var passedTime = Time.time - time;
            // Example: Duration 2 and a starting volume of 0.8 give 0.4 after one second. A
            // Duration of 0 makes 0/0 NaN, so the loop is skipped and full volume is set at once.
            var amount = passedTime / duration;
            while (amount < 1)
            {
                Target.volume = amount * defaultVolume;
                yield return null;
                passedTime = Time.time - time;
                amount = passedTime / duration;
            }

            Target.volume = defaultVolume;
        }
        
        void Start()
        {
            defaultVolume = Target.volume;
            if (PlayOnAwake)
            {
                Play();
            }
        }

        void Update()
        {
        
        }
    }
}
