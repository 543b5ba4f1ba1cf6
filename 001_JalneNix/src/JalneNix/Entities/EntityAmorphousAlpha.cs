/*
 * A possessable physics body that walks, jumps and performs a falling drop attack, and that deals
 * or takes damage depending on which soul occupies it. Operate records input into pending fields
 * (horizontal speed, jump impulse, drop-attack flag), and FixedUpdate applies them and resolves
 * the drop attack on landing. Update runs the ambient sound timer, the post-damage cooldown and
 * the drop-attack particles. On death the body scatters soul tips and, when Respawn is set, hides
 * itself and reappears at its start position after two staged two-second timers.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Effects;
using JalneNix.Interaction;
using JalneNix.Operation;
using System;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;
using AK.Wwise;

namespace JalneNix.Entities
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class EntityAmorphousAlpha : Entity
    {
        private Rigidbody2D _Rigidbody2D;

        [SerializeField] private bool Respawn = default;
        private Vector2 StartPosition;

        [SerializeField] private LayerMask GroundLayer = default;
        [SerializeField] private Transform FootPosition = default;
        [SerializeField] private float FootRadius = default;
        [SerializeField] private float JumpForce = default;
        [SerializeField] private MonoBehaviour _DefaultSoul = default;

        /// <summary>
        /// Null when the serialized component is unset or does not implement ISoul.
        /// </summary>
        private ISoul DefaultSoul => _DefaultSoul ? _DefaultSoul as ISoul : null;
        [SerializeField] private SpriteRenderer _SpriteRenderer = default;

        [SerializeField] private float SoulTipDiffuseMin = 1.0f;
        [SerializeField] private float SoulTipDiffuseMax = 3.0f;

        [SerializeField] private ParticleSystem dropAttackEffect = default;
        [SerializeField] private float DropAttackForce = default;
        [SerializeField] private LayerMask DropAttackTarget = default;

        [SerializeField] private GameObject RespawnChargeEffect = default;

        [SerializeField] private AudioSource RandomSoundSource = default;
        [SerializeField] private AudioClip RandomSound = default;
        [SerializeField] private float RandomSoundInterval = default;
        [SerializeField] private float RandomSoundIntervalRange = default;
        private float RandomSoundPlayTime = default;

        /// <summary>
        /// Not serialized: a horizontal axis of 1 gives 1.5 units per second.
        /// </summary>
        private float Speed = 1.5f;
        [SerializeField] private float FlipInterval = 0.5f;

        [SerializeField] private GameObject SoulTip = default;
        [SerializeField] private int SoulTipCount = default;

        [SerializeField] AK.Wwise.Event evDropImpact = default;

        /// <summary>
        /// Possession by the player subject counts as Friend; any other soul, or no soul, counts as
        /// Enemy.
        /// </summary>
        protected override EntityType SelfEntityType
        {
            get
            {
                if (CurrentSoul is PlayerSubject)
                {
                    return EntityType.Friend;
                }
                else
                {
                    return EntityType.Enemy;
                }
            }
        }

        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            _Rigidbody2D = GetComponent<Rigidbody2D>();
            StartPosition = transform.position;

            // Created here, so Move and the Highlight setter rely on initialization having run;
            // Operate returns early until then.
            materialController = new NormalMappedSpriteMaterialController(_SpriteRenderer, true);

            SubsystemManager.GetSystem<PlayerSystem>().RegisterPossessableAsHighlightTarget(this);
        }

        public override bool Leave(ISoul soul)
        {

            return base.Leave(soul);
        }

        /// <summary>
        /// Seconds left of the stun set by OnDamaged; Update counts it down and mirrors it into
        /// isInCoolTime.
        /// </summary>
        float CoolTimer = 0.0f;
        bool isInCoolTime = false;

        /// <summary>
        /// Time of the last facing change, used to limit flips to one per FlipInterval.
        /// </summary>
        float FlippedTime = 0.0f;

        /// <summary>
        /// Set by an Act1 press and cleared by FixedUpdate when the fall ends.
        /// </summary>
        bool DropAttack = false;

        /// <summary>
        /// Written by Operate and consumed by FixedUpdate; the impulse is cleared after it is
        /// applied once.
        /// </summary>
        float UpdateMovementHorizontal = 0.0f;
        Vector2 UpdateImpulseForce = Vector2.zero;
        public override void Operate(OperationInput _operation)
        {
            if (!IsInitialized) return;

            // During a drop attack Move is skipped, so no jump is queued and the last horizontal
            // value stays in use.
            if (!DropAttack)
            {
                Move(_operation);
            }

            if (_operation.Act1.ButtonDown && !DropAttack)
            {
                DropAttack = true;
                // Cancels any upward motion so FixedUpdate's landing test, which fires on a
                // non-negative vertical velocity, does not trigger at once while the body is
                // rising.
                _Rigidbody2D.velocity = new Vector2(0.0f, -0.1f);
            }
        }

        public override bool Possess(ISoul soul)
        {
            return base.Possess(soul);
        }

        private void Move(OperationInput _operation)
        {
            // Jumps only on the press frame while grounded; zeroing vertical velocity makes the
            // jump height independent of the current fall speed.
            if (_operation.Jump.ButtonDown && GroundCheck())
            {
                _Rigidbody2D.velocity = new Vector2(_Rigidbody2D.velocity.x, 0.0f);
                UpdateImpulseForce = new Vector2(0.0f, JumpForce);
            }

            // Under the damage cooldown a jump can still be queued, but horizontal movement and
            // facing are frozen.
            if (isInCoolTime) return;

            UpdateMovementHorizontal = _operation.HorizontalAxis * Speed;

            // Facing changes at most once per FlipInterval: negative input sets scale x and
            // NormalInvert to 1, positive input sets both to -1, and zero leaves both unchanged.
            if (Time.time - FlippedTime >= FlipInterval)
            {
                if (UpdateMovementHorizontal < 0.0f)
                {
                    transform.localScale = new Vector3(1, 1, 1);
                    materialController.NormalInvert = 1;
                    FlippedTime = Time.time;
                }
                if (UpdateMovementHorizontal > 0.0f)
                {
                    transform.localScale = new Vector3(-1, 1, 1);
                    materialController.NormalInvert = -1;
                    FlippedTime = Time.time;
                }
            }
        }

        protected void FixedUpdate()
        {
            if (!IsInitialized) return;

            // Horizontal velocity is overwritten every physics step except during cooldown, when
            // existing momentum is left alone.
            if (!isInCoolTime)
            {
                _Rigidbody2D.velocity = new Vector2(UpdateMovementHorizontal, _Rigidbody2D.velocity.y);
            }
            _Rigidbody2D.AddForce(UpdateImpulseForce, ForceMode2D.Impulse);
            UpdateImpulseForce = Vector2.zero;

            if (DropAttack)
            {
                bool hitDetected = false;

                // Fills at most the 20-slot buffer; a contact normal with positive y means a
                // surface below pushing up.
                int contactCount = _Rigidbody2D.GetContacts(tempContacts);
                for (int i = 0; i < contactCount; i++)
                {
                    if (tempContacts[i].normal.y > 0)
                    {
                        hitDetected = true;
                        break;
                    }
                }

                // Impact resolves on such a contact or once the body is no longer falling.
                if (hitDetected || _Rigidbody2D.velocity.y > -Mathf.Epsilon)
                {
                    evDropImpact.Post(gameObject);
                    InteractionEffectSpawner.Instance.ShakeCamera(1f, true);

                    // Uses a fixed 0.5 radius around the foot, independent of FootRadius, over the
                    // DropAttackTarget layers.
                    var colliders = Physics2D.OverlapCircleAll(FootPosition.position, 0.5f, DropAttackTarget);

                    foreach (var _collider in colliders)
                    {
                        var iDamageable = _collider.GetComponent<IDamageable>();
                        if (iDamageable != null)
                        {
                            // Power is 1, and the attack is typed Friend only while a Friend soul
                            // is inside; an Alpha's IsHit ignores Enemy-typed attacks and attacks
                            // it made itself.
                            iDamageable.Attack(new Attack()
                            {
                                Owner = gameObject,
                                Power = 1,
                                OwnerEntityType = CurrentSoul != null && CurrentSoul.SoulType == SoulType.Friend ? EntityType.Friend : EntityType.Enemy
                            });
                        }
                    }

                    DropAttack = false;
                }


                // Applied every physics step while the attack is active, including the step on
                // which it resolves.
                _Rigidbody2D.AddForce(new Vector2(0.0f, -DropAttackForce));
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        protected void Update()
        {
            // The timer starts at 0, so the first sound plays on the first frame. Later gaps are
            // uniform in Interval ± Range/2; for example, 5 and 2 give gaps of 4 to 6 seconds.
            if (RandomSoundPlayTime <= Time.time)
            {
                RandomSoundSource.PlayOneShot(RandomSound);
                RandomSoundPlayTime = Time.time + Random.Range(RandomSoundInterval - RandomSoundIntervalRange * 0.5f, RandomSoundInterval + RandomSoundIntervalRange * 0.5f);
            }


            // OnDamaged sets 1.0, so movement stays frozen for about one second, until the timer
            // drops below zero and is reset.
            if (CoolTimer > 0.0f)
            {
                CoolTimer -= Time.deltaTime;
                isInCoolTime = true;
            }
            if (CoolTimer < 0.0f)
            {
                CoolTimer = 0.0f;
                isInCoolTime = false;
            }


            if (DropAttack)
            {
                dropAttackEffect.Play();
            }
            else
            {
                // StopEmitting lets particles already emitted finish instead of clearing them.
                dropAttackEffect.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        /// <summary>
        /// True if any ground-layer collider within FootRadius of the foot belongs to another
        /// GameObject, so this body's own collider never counts.
        /// </summary>
        private bool GroundCheck()
        {
            var colliders = Physics2D.OverlapCircleAll(FootPosition.position, FootRadius, GroundLayer);

            bool flag = false;

            foreach (var collider in colliders)
            {
                if (collider.gameObject != gameObject)
                {
                    flag = true;
                }
            }

            return flag;
        }

        /// <summary>
        /// Reused contact buffer for the drop-attack test; contacts beyond 20 are dropped.
        /// </summary>
        readonly ContactPoint2D[] tempContacts = new ContactPoint2D[20];

        protected override void OnDamaged(Attack attack)
        {
            base.OnDamaged(attack);

            // Knocks the body back 0.5 units toward +x when the attacker's x scale is positive,
            // otherwise toward -x; attack.Owner must be non-null.
            _Rigidbody2D.MovePosition(transform.position + (attack.Owner.transform.localScale.x > 0 ? new Vector3(0.5f, 0.0f, 0.0f) : new Vector3(-0.5f, 0.0f, 0.0f)));

            // Starts the one-second stun counted down in Update.
            CoolTimer = 1.0f;
        }

        protected override bool OnDeath()
        {
            base.OnDeath();

            InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);

            // Drops happen only while SoulTipCount is positive, and it is zeroed below, so a
            // respawned body drops no screws or tips on later deaths. The int Range(1, 20) gives 1
            // to 19 screws.
            if (SoulTipCount > 0)
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f)
                {
                    InteractionEffectSpawner.Instance.SpawnFieldItem(transform.position, "Screw", UnityEngine.Random.Range(1, 20));
                }

                for (int i = 0; i < SoulTipCount; i++)
                {
                    // Each tip spawns at z -4 and gets an impulse in a random direction, with a
                    // strength between SoulTipDiffuseMin and SoulTipDiffuseMax.
                    float generateAngle = UnityEngine.Random.Range(0.0f, 2.0f * Mathf.PI);
                    float powerRange = UnityEngine.Random.Range(SoulTipDiffuseMin, SoulTipDiffuseMax);

                    var powerDiffuse = Instantiate(SoulTip,
                        transform.position + new Vector3(0, 0, -4f),
                        Quaternion.identity);

                    powerDiffuse.GetComponent<Rigidbody2D>().AddForce(Quaternion.Euler(0.0f, 0.0f, generateAngle * Mathf.Rad2Deg) * (powerRange * Vector2.right), ForceMode2D.Impulse);
                }
            }

            SoulTipCount = 0;

            // Respawn path: HP is restored and position reset while the body is hidden, the charge
            // effect appears at the start point after 2 seconds, and the body reactivates 2
            // seconds later. This path returns false instead of true.
            if (Respawn)
            {
                HP = DefaultHP;
                Debug.Log("Refresh Position");
                transform.position = StartPosition;
                gameObject.SetActive(false);
                Observable.Timer(TimeSpan.FromSeconds(2), Scheduler.MainThread).Subscribe(_ =>
                {
                    GameObject RespawnCharge = Instantiate(RespawnChargeEffect,
                        new Vector3(StartPosition.x, StartPosition.y, -5.0f),
                        Quaternion.identity);
                    Observable.Timer(TimeSpan.FromSeconds(2), Scheduler.MainThread).Subscribe(__ =>
                    {
                        gameObject.SetActive(true);
                        RespawnCharge.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    });
                });

                return false;
            }

            return true;
        }

        protected override bool IsHit(Attack attack)
        {
            // Neutral attacks never hit, a Neutral self is never hit, and the body's own attacks
            // never hit it.
            if (attack.OwnerEntityType == EntityType.Neutral || SelfEntityType == EntityType.Neutral)
                return false;

            if (attack.Owner == gameObject)
                return false;

            // An unpossessed body is never hit, and Enemy-typed attacks never hit it.
            return CurrentSoul != null && attack.OwnerEntityType != EntityType.Enemy;
        }

        private float highlight;

        private void SetOutline(float a)
        {
            var col = materialController.OutlineColor;
            col.a = a;
            materialController.OutlineColor = col;
        }

        private NormalMappedSpriteMaterialController materialController;

        /// <summary>
        /// Setting the highlight also writes the value into the outline colour's alpha.
        /// </summary>
        public override float Highlight
        {
            get => highlight;
            set
            {
                highlight = value;
                SetOutline(value);
            }
        }
    }
}
