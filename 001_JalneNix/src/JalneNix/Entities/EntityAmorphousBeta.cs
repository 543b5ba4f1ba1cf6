/*
 * A stand-alone damageable body with its own HP that takes hits according to the attacker's side.
 * At zero HP it explodes, may drop screws, and is either destroyed or hidden and revived in place.
 * Initialize must run to mark it ready and restore HP; Update does nothing beyond that check.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Interaction;
using System;
using UniRx;
using UnityEngine;

namespace JalneNix.Entities
{
    public class EntityAmorphousBeta : MonoBehaviour, IInitializable, IDamageable
    {
        [SerializeField] private float DefaultHP = 5.0f;

        public float HP { get; private set; } = 5.0f;
        [SerializeField] private float Defense = 0.0f;

        [SerializeField] private bool respawn = default;
        [SerializeField] private GameObject respawnChargeEffect = default;

        private bool IsInitialized { get; set; } = false;

        public EffectStateMask Effects { get; set; }
        public bool IgnoreFriendAttack { get; set; }


        public bool Attack(Attack attack)
        {
            // Enemy attacks never land, Friend attacks are dropped only while IgnoreFriendAttack
            // is set, and attacks from any other side always land.
            if (attack.OwnerEntityType == EntityType.Enemy) return false;

            if (attack.OwnerEntityType == EntityType.Friend)
            {
                if (IgnoreFriendAttack)
                {
                    return false;
                }
            }

            // Damage is Power divided by Defense + 1; for example, Power 1 with Defense 1 removes
            // 0.5 HP.
            HP -= attack.Power * (1 / (Defense + 1));

            InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);

            HPCheck();

            return true;
        }

        private void HPCheck()
        {
            if (HP <= 0.0f)
            {
                InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);

                // Half of the deaths also drop 1 to 19 screws, since the int Range upper bound is
                // exclusive.
                if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f)
                {
                    InteractionEffectSpawner.Instance.SpawnFieldItem(transform.position, "Screw", UnityEngine.Random.Range(1, 20));
                }

                if (!respawn)
                {
                    Destroy(gameObject);
                }
                else
                {
                    HP = DefaultHP;
                    gameObject.SetActive(false);

                    // The charge effect appears where the body died after 2 seconds, and the body
                    // reactivates 2 seconds later with its HP already restored.
                    Observable.Timer(TimeSpan.FromSeconds(2), Scheduler.MainThread).Subscribe(_ =>
                    {
                        GameObject respawnCharge = Instantiate(respawnChargeEffect,
                            new Vector3(transform.position.x, transform.position.y, -5.0f),
                            Quaternion.identity);
                        Observable.Timer(TimeSpan.FromSeconds(2), Scheduler.MainThread).Subscribe(__ =>
                        {
                            gameObject.SetActive(true);
                            respawnCharge.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                        });
                    });
                }
            }
        }

        public UniTask Initialize()
        {
            IsInitialized = true;

            HP = DefaultHP;

            return UniTask.CompletedTask;
        }

        private void Start()
        {
        }

        private void Update()
        {
            if (!IsInitialized) return;
        }
    }
}
