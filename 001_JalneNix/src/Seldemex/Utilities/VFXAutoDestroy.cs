/*
 * Destroys its GameObject once the minimum lifetime has passed, the VisualEffect has no live
 * particles and none of the AudioSources is playing. References left empty in the Inspector are
 * filled from components on the same GameObject.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Seldemex.Utilities
{
    public class VFXAutoDestroy : MonoBehaviour
    {
        [SerializeField] private float MinAliveTime = 1.0f;

        private float StartTime;
        [SerializeField] private VisualEffect _VisualEffect;
        [SerializeField] private AudioSource[] _AudioSources;

        // Start is called before the first frame update
        private void Start()
        {
            if (_VisualEffect == null)
            {
                VisualEffect v = GetComponent<VisualEffect>();
                _VisualEffect = v;
            }


            if (_AudioSources == null || _AudioSources.Length == 0)
            {
                AudioSource a = GetComponent<AudioSource>();
                if (a != null && a)
                {
                    _AudioSources = new AudioSource[] { a };
                }
            }

            // Measured in scaled time, so a time scale of 0 holds the object alive past
            // MinAliveTime.
            StartTime = Time.time;
        }

        // Update is called once per frame
        private void Update()
        {
            // With MinAliveTime 1 and Start at 10 seconds, checks begin at 11 seconds and repeat
            // every frame until nothing is still playing.
            if (Time.time - StartTime >= MinAliveTime)
            {
                bool doDestroy = true;
                if (_VisualEffect != null && _VisualEffect && _VisualEffect.aliveParticleCount > 0)
                {
                    doDestroy = false;
                }

                if (doDestroy)
                {
                    foreach (AudioSource a in _AudioSources)
                    {
                        if (a != null && a && a.isPlaying)
                        {
                            doDestroy = false;
                            break;
                        }
                    }
                }

                if (doDestroy)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
