/*
 * A projectile that is harmless until it sparks, which happens when it is attacked or, if enabled
 * in Init, when it touches a ground layer. Once sparked, any trigger contact with its host calls
 * ForceDamage, and contact with anything else deals an enemy attack of power 1. It destroys itself
 * when its lifetime ends or one second after sparking, whichever comes first. The host may also
 * destroy it sooner through DestroySelf.
 */
using System;
using AK.Wwise;
using Cysharp.Threading.Tasks;
using JalneNix.Interaction;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace JalneNix.Entities
{
    public class AmorphousThetaDashBall : MonoBehaviour, IDamageable
    {
        [SerializeField] private GameObject spark;
        [SerializeField] private LayerMask groundLayer;

        [SerializeField] private Event evPlay;
        [SerializeField] private Event evStop;

        private AmorphousThetaDash Host { get; set; }
        private bool Sparked { get; set; }

        private bool SparkByHitGround { get; set; }

        public void Init(AmorphousThetaDash host, float lifeTime, bool sparkByHitGround = false)
        {
            Host = host;
            // The lifetime timer and the spark timer can both be pending; DestroySelf's guard
            // makes the later call do nothing.
            DestroyAsync(lifeTime).Forget();
            SparkByHitGround = sparkByHitGround;
        }

        public float HP => 1;
        public EffectStateMask Effects { get; }

        public bool Attack(Attack attack)
        {
            Spark();

            InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);
            return true;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // Shifts 1 by the collider's layer index and tests that bit against the ground mask.
            if (((1 << other.collider.gameObject.layer) & groundLayer.value) != 0 && SparkByHitGround)
            {
                Spark();
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!Sparked) return;

            if (other.gameObject == Host.gameObject)
            {
                Host.ForceDamage(this);
            }
            else
            {
                IDamageable d = other.GetComponent<IDamageable>();
                d?.Attack(new Attack
                {
                    Owner = gameObject,
                    OwnerEntityType = EntityType.Enemy,
                    Power = 1f
                });
            }
        }

        private void Spark()
        {
            // Sparking happens once, so repeated hits neither restart the one-second fuse nor
            // replay the sound.
            if (Sparked) return;
            Sparked = true;
            spark.SetActive(true);
            evPlay.Post(gameObject);
            DestroyAsync(1f).Forget();
        }

        private async UniTaskVoid DestroyAsync(float delay)
        {
            await UniTask.Delay(TimeSpan.FromSeconds(delay));
            DestroySelf();
        }

        public void DestroySelf()
        {
            // Returns once Unity has destroyed this component, so the host and both timers can all
            // call this without a second explosion.
            if (!this) return;

            InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            evStop.Post(gameObject);
        }
    }
}
