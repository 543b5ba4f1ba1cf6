/*
 * An enemy body that thrusts along its facing at all times and turns toward the input direction,
 * exploding on any collision. Operate turns the input vector into a target angle, limited by
 * maxAngularVelocity and scaled by input length. FixedUpdate pushes along transform.right and
 * rotates the rigidbody to that angle. Input is ignored for spawnCoolTime seconds after Start. A
 * collision runs OnDeath, which spawns effects and damages anything within 1.5 units, then Kill.
 */
using JalneNix.Interaction;
using JalneNix.Operation;
using UnityEngine;

namespace JalneNix.Entities
{
    public class AmorphousMu : Entity
    {
        [SerializeField] private float accelForce;
        /// <summary>
        /// Largest turn step in radians per Operate call. It is reached only when the target lies
        /// directly behind the body and the input has length 1.
        /// </summary>
        [SerializeField, Min(0)] private float maxAngularVelocity;
        [SerializeField] private Rigidbody2D rigidbody2D;
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private LayerMask involvedLayer;
        [SerializeField] private float spawnCoolTime = 1f;
        /// <summary>
        /// Hit buffer for the death blast; at most 20 colliders are damaged.
        /// </summary>
        private Collider2D[] involvedDamageable = new Collider2D[20];

        private float startTime;


        private float CurrentTargetAngle { get; set; }

        private Vector2 CurrentDirection
        {
            get => transform.right;
            set => transform.rotation = Quaternion.FromToRotation(Vector2.right, value);
        }


        public override void Operate(OperationInput operation)
        {
            // Until spawnCoolTime has passed since Start, the target angle stays where Start put
            // it.
            if (Time.time - startTime < spawnCoolTime)
            {
                return;
            }

            // 指定された入力全体の大きさを取得しておく。
            Vector2 input = new Vector2(operation.HorizontalAxis, operation.VerticalAxis);
            float inputLength = input.magnitude;
            // Normalize leaves a zero vector as zero. Atan2(0, 0) is 0, but inputLength 0 then
            // makes the turn step 0.
            input.Normalize();

            //目的の角度までの差を求める。
            Vector2 direction = CurrentDirection;
            float currentAngle = Mathf.Atan2(direction.y, direction.x);
            // The raw difference can lie anywhere in (-2π, 2π). The wrap below brings it into [-π,
            // π], so the body turns the short way round.
            float diff = Mathf.Atan2(input.y, input.x) - currentAngle;

            // 角度が180度を超えていたら修正する
            if (diff > Mathf.PI)
            {
                diff -= Mathf.PI * 2;
            }
            else if (diff < -Mathf.PI)
            {
                diff += Mathf.PI * 2;
            }

            // 回転速度の制限に則った値になるように修正する
            diff /= Mathf.PI;
            // Maps [-π, π] to [-1, 1] and scales it. Example: diff π/2, maxAngularVelocity 0.5,
            // inputLength 1 gives 0.5 × 0.5 = 0.25 rad. The step shrinks as the remaining angle
            // shrinks.
            diff *= maxAngularVelocity * inputLength;

            // Measured from the current facing, so each call sets a target only one step ahead
            // rather than accumulating.
            CurrentTargetAngle = currentAngle + diff;
        }

        protected override void Start()
        {
            Vector2 direction = CurrentDirection;
            float currentAngle = Mathf.Atan2(direction.y, direction.x);
            // Seeds the target with the current facing, so the first FixedUpdate does not snap the
            // rotation to angle 0.
            CurrentTargetAngle = currentAngle;

            startTime = Time.time;
        }

        private void Update()
        {
        }

        void FixedUpdate()
        {
            // Thrust is constant and independent of input; input only steers.
            rigidbody2D.AddForce(CurrentDirection * accelForce);
            // MoveRotation takes degrees, so the radian target is converted.
            rigidbody2D.MoveRotation(CurrentTargetAngle * Mathf.Rad2Deg);
        }

        protected override EntityType SelfEntityType => EntityType.Enemy;

        public override bool Possess(ISoul soul)
        {
            if (!base.Possess(soul))
            {
                return false;
            }

            // Velocity is reset on each successful possession.
            rigidbody2D.velocity = Vector2.zero;

            if (soul is PlayerSubject)
            {
                spriteRenderer.material.SetFloat("_MeterValue", 1f);
            }

            return true;
        }


        public override bool Leave(ISoul soul)
        {
            if (!base.Leave(soul))
            {
                return false;
            }

            if (soul is PlayerSubject)
            {
                spriteRenderer.material.SetFloat("_MeterValue", 0f);
            }

            return true;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // Any collision at all triggers death. Kill runs only if OnDeath reports true.
            if (OnDeath())
            {
                Kill();
            }
        }

        protected override bool OnDeath()
        {
            if (!base.OnDeath())
            {
                return false;
            }

            InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);
            if (Random.Range(0f, 1f) <= 0.3f)
            {
                InteractionEffectSpawner.Instance.SpawnFieldItem(transform.position, "Screw", 1);
            }

            InteractionEffectSpawner.Instance.SpawnSoulTip(transform.position, 3, 5f, 15f);
            // The blast radius is 1.5 units, filtered by involvedLayer.
            var involvedCount = Physics2D.OverlapCircleNonAlloc(transform.position, 1.5f, involvedDamageable, involvedLayer);
            for (int i = 0; i < involvedCount; i++)
            {
                IDamageable damageable = involvedDamageable[i].attachedRigidbody.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    damageable.Attack(new Attack()
                    {
                        Owner = gameObject,
                        Power = 1f,
                        OwnerEntityType = EntityType.Neutral,
                    });
                }
            }

            return true;
        }
    }
}
