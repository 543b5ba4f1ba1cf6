/*
 * A timed effect object. After MaxLifetime seconds it stops emitting from its VFX graph and
 * particle system. It then waits ParticleMaxLifeTime more, so live particles can finish, before
 * destroying itself. DestroySoulTip ends its life early by rewinding StartTime and plays a pickup
 * sound.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace JalneNix.Objects
{
    public class SoulTip : MonoBehaviour
    {
        [SerializeField] string VFXRateProperty = default;
        [SerializeField] VisualEffect TargetVFX = default;
        [SerializeField] ParticleSystem TargetParticle = default;
        ParticleSystem.EmissionModule ParticleEmission;
        [SerializeField] float MaxLifetime = 20f;
        [SerializeField] float ParticleMaxLifeTime = 3f;
        [SerializeField] AudioSource GetSoundSource = default;
        [SerializeField] AudioClip GetSound = default;

        bool isVFXStopped = false;
        bool isAlive = true;

        float StartTime;

        void Start()
        {
            if (!TargetVFX) TargetVFX = GetComponent<VisualEffect>();
            if (!TargetParticle) TargetParticle = GetComponent<ParticleSystem>();
            if (TargetParticle) ParticleEmission = TargetParticle.emission;
            StartTime = Time.time;
        }

        void Update()
        {
            if (!isVFXStopped && Time.time - StartTime > MaxLifetime)
            {
                if (TargetVFX) TargetVFX.SetFloat(VFXRateProperty, 0);
                if (TargetParticle) ParticleEmission.enabled = false;
                isAlive = false;
                isVFXStopped = true;
            }
            if (Time.time - StartTime > MaxLifetime + ParticleMaxLifeTime)
            {
                Destroy(this.gameObject);
            }
        }

        public bool DestroySoulTip()
        {
            if (!isAlive) return false;

            isAlive = false;
            // Rewinding makes the elapsed time equal MaxLifetime now, so emission stops on the
            // next frame and destruction follows ParticleMaxLifeTime later. With 20 and 3, a call
            // at time 5 sets StartTime to -15, and destruction comes just after time 8.
            StartTime = Time.time - MaxLifetime;

            GetSoundSource.PlayOneShot(GetSound);
            return true;
        }
    }
}
