/*
 * A possessable body that walks and jumps under input. When Act1 is pressed, or when it dies, it
 * freezes, swells for chargeTime seconds and then explodes. Operate either starts the charge or
 * stores a horizontal force and an optional jump. FixedUpdate applies that stored force once and
 * then clears it. While charging, Update grows the scale and shader overlay with the meter. When
 * the meter reaches 1, it spawns effects, attacks damageables within 1.5 units and calls Kill.
 * OnDeath turns death into a charge, so the blast comes from Update rather than from the death
 * call.
 */
using JalneNix.Interaction;
using JalneNix.Operation;
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Entities
{
    public class AmorphousEpsilon : Entity
    {
        /// <summary>
        /// Serialized as a MonoBehaviour so it can be assigned in the Inspector. DefaultSoul casts
        /// it to ISoul, which gives null when the field is unassigned or destroyed, or when the
        /// component does not implement ISoul.
        /// </summary>
        [SerializeField] private MonoBehaviour defaultSoul;
        [SerializeField] private Rigidbody2D rigidbody2D;
        [SerializeField] private float jumpForce;
        [SerializeField] private float horizontalSpeed;
        [SerializeField] private Transform footPosition;
        [SerializeField] private float footRadius;
        [SerializeField] private LayerMask groundLayer;
        [SerializeField] private float movementForce;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private LayerMask involvedLayer;
        /// <summary>
        /// Seconds from StartCharging until the meter reaches 1 and the body explodes. With 2, the
        /// meter is 0.5 one second in.
        /// </summary>
        [SerializeField] private float chargeTime = 2f;
        private bool IsCharging { get; set; }
        private float ChargeStartTime { get; set; }

        /// <summary>
        /// Reused hit buffer for OverlapCircleNonAlloc in Update, so at most 20 colliders are hit
        /// by the blast.
        /// </summary>
        private Collider2D[] involvedDamageable = new Collider2D[20];


        private ISoul DefaultSoul
        {
            get
            {
                if (defaultSoul)
                {
                    return defaultSoul as ISoul;
                }

                return null;
            }
        }


        /// <summary>
        /// Friend only while a PlayerSubject possesses the body. Any other soul, or no soul, makes
        /// it Enemy.
        /// </summary>
        protected override EntityType SelfEntityType
        {
            get
            {
                if (CurrentSoul is PlayerSubject)
                {
                    return EntityType.Friend;
                }

                return EntityType.Enemy;
            }
        }


        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            // Set after base.InternalInitialize, so this value is the one left in place.
            HP = 1f;
        }


        public override bool Leave(ISoul soul)
        {
            if (!base.Leave(soul))
            {
                return false;
            }

            if (soul is PlayerSubject)
            {
                // Clears the meter shader value that Possess sets to 1 for the player.
                spriteRenderer.material.SetFloat("_MeterValue", 0f);
            }

            return true;
        }

        public override void Operate(OperationInput _operation)
        {
            if (!IsInitialized)
            {
                return;
            }


            // Once charging has started, all input is ignored, so the charge cannot be cancelled
            // or steered. UpdateForce is no longer refilled either.
            if (!IsCharging)
            {
                if (_operation.Act1.ButtonDown)
                {
                    // Returns so the same input does not also move the body in this frame.
                    StartCharging();
                    return;
                }

                Move(_operation);
            }
        }

        private void StartCharging()
        {
            if (IsCharging)
            {
                return;
            }

            IsCharging = true;
            ChargeStartTime = Time.time;
            // Kinematic with zero velocity pins the body in place while it swells. Nothing here
            // switches it back, because the charge ends in Kill.
            rigidbody2D.isKinematic = true;
            rigidbody2D.velocity = Vector2.zero;
        }


        public override bool Possess(ISoul soul)
        {
            if (!base.Possess(soul))
            {
                return false;
            }

            if (soul is PlayerSubject)
            {
                spriteRenderer.material.SetFloat("_MeterValue", 1f);
            }

            return true;
        }

        private Vector2 UpdateForce { get; set; }

        private void Move(OperationInput operation)
        {
            if (operation.Jump.ButtonDown && GroundCheck())
            {
                // Zeroing vertical speed first makes the jump height the same whether the body was
                // rising or falling.
                rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, 0f);
                rigidbody2D.AddForce(new Vector2(0, jumpForce), ForceMode2D.Impulse);
            }


            float targetVelocity = operation.HorizontalAxis * horizontalSpeed;
            float currentVelocity = rigidbody2D.velocity.x;
            // Math.Sign gives -1, 0 or 1, so the push is either full movementForce toward the
            // target speed or nothing. Example: axis 1, horizontalSpeed 5, current x speed 3 gives
            // sign(2) = 1, a push to the right.
            float force = Math.Sign(targetVelocity - currentVelocity);
            // Stored rather than applied, because FixedUpdate adds it during the physics step and
            // then resets it.
            UpdateForce = Vector2.right * (movementForce * force);
        }

        private bool GroundCheck()
        {
            var cols = Physics2D.OverlapCircleAll(footPosition.position, footRadius, groundLayer);
            bool result = false;
            foreach (var col in cols)
            {
                // Skips colliders on this body's own rigidbody, so its own collider never counts
                // as ground. The first other hit is enough.
                if (col.attachedRigidbody != rigidbody2D)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        private void Update()
        {
            if (IsCharging)
            {
                // Example: with chargeTime 2 and 1 s elapsed, the meter is 0.5, so the scale is
                // 1.15 plus a random jitter of up to 0.07 each frame.
                float meter = (Time.time - ChargeStartTime) / chargeTime;


                transform.localScale = Vector3.one * (1f + meter * 0.3f + UnityEngine.Random.Range(0f, 0.07f));
                spriteRenderer.material.SetFloat("_Overlay", meter);


                if (meter >= 1)
                {
                    InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);
                    // 30% chance to drop one "Screw" field item.
                    if (UnityEngine.Random.Range(0f, 1f) <= 0.3f)
                    {
                        InteractionEffectSpawner.Instance.SpawnFieldItem(transform.position, "Screw", 1);
                    }

                    InteractionEffectSpawner.Instance.SpawnSoulTip(transform.position, 3, 5f, 15f);
                    var involvedCount = Physics2D.OverlapCircleNonAlloc(transform.position, 1.5f, involvedDamageable, involvedLayer);
                    for (int i = 0; i < involvedCount; i++)
                    {
                        IDamageable damageable = involvedDamageable[i].attachedRigidbody.GetComponent<IDamageable>();
                        if (damageable != null)
                        {
                            // A Neutral owner type passes EntityAmourphouseAlpha.Attack, which
                            // rejects only Enemy-owned attacks.
                            damageable.Attack(new Attack()
                            {
                                Owner = gameObject,
                                Power = 1f,
                                OwnerEntityType = EntityType.Neutral,
                            });
                        }
                    }

                    // Kill comes after the blast, in the same frame the meter reaches 1.
                    Kill();
                }
            }
        }

        private void FixedUpdate()
        {
            // The force is applied for one physics step and then cleared. Without fresh Operate
            // calls the body gets no further push.
            rigidbody2D.AddForce(UpdateForce, ForceMode2D.Force);
            UpdateForce = Vector2.zero;
        }

        protected override bool OnDeath()
        {
            if (!base.OnDeath())
            {
                return false;
            }

            // Returns false after starting the charge. A caller using the
            // AmorphousMu.OnCollisionEnter2D pattern therefore does not kill at once, and the Kill
            // comes from Update when the meter fills.
            StartCharging();
            return false;
        }
    }
}
