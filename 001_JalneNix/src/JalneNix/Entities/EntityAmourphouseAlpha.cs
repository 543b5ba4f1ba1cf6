/*
 * A possessable walker with HP. It moves by setting horizontal velocity, jumps, and on Act1
 * performs a drop attack: it slams downward until it touches ground or stops falling, then damages
 * targets near its feet. Operate stores input and FixedUpdate applies it, while Update runs a
 * random voice, the hit cooldown timer and the drop-attack VFX rate. A hit from a non-Enemy source
 * knocks it 0.5 units, blocks movement for 1 s and lowers HP scaled by Defense. At 0 HP it
 * explodes, scatters soul tips, and then either respawns after a 4 s sequence or is destroyed.
 * Initialization happens in OnEnable or in Initialize, depending on InitializeOnEnable.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Interaction;
using JalneNix.Operation;
using System.Threading;
using UniRx;
using UnityEngine;

namespace JalneNix.Entities
{
    /// <summary>
    /// Ensures InternalInitialize's GetComponent finds a Rigidbody2D.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class EntityAmourphouseAlpha : DefaultPossessable, IInitializable, IDamageable
    {
        //設定
        [SerializeField] private float DefaultHP = 5.0f;
        [SerializeField] private bool InitializeOnEnable = false;
        [SerializeField] private bool Respawn = false;
        [SerializeField] private LayerMask GroundLayer;
        [SerializeField] private Transform FootPosition;
        [SerializeField] private float FootRadius;
        [SerializeField] private float JumpForce;
        /// <summary>
        /// Damage is divided by (Defense + 1). Example: Defense 1 turns an attack of power 1 into
        /// 0.5 HP lost.
        /// </summary>
        [SerializeField] private float Defense = 0f;
        [SerializeField] private SpriteRenderer _SpriteRenderer;

        [SerializeField] private float SoulTipDiffuseMin = 1.0f;
        [SerializeField] private float SoulTipDiffuseMax = 3.0f;

        /// <summary>
        /// Minimum seconds between facing updates in Move.
        /// </summary>
        [SerializeField] private float FlipInterval = 0.5f;


        //攻撃
        [SerializeField] private UnityEngine.VFX.VisualEffect DropAttackEffect;
        [SerializeField] private float DropAttackForce;
        [SerializeField] private LayerMask DropAttackTarget;

        [SerializeField] private GameObject RespawnChargeEffect;

        [SerializeField] private AudioSource RandomSoundSource;
        [SerializeField] private AudioClip RandomSound;
        [SerializeField] private float RandomSoundInterval;
        /// <summary>
        /// Width of the window around RandomSoundInterval. With interval 4 and range 2, the next
        /// call comes 3 to 5 s later.
        /// </summary>
        [SerializeField] private float RandomSoundIntervalRange;

        [SerializeField] private GameObject SoulTip;
        [SerializeField] private int SoulTipCount;


        /// <summary>
        /// Zero until InternalInitialize copies DefaultHP.
        /// </summary>
        public float HP { get; private set; }
        private Rigidbody2D _Rigidbody2D;

        //クールタイム
        private float CoolTimer = 0.0f;
        /// <summary>
        /// True from an Act1 press until FixedUpdate detects landing. While set, Operate skips
        /// Move.
        /// </summary>
        private bool DropAttack = false;
        /// <summary>
        /// Derived from CoolTimer in Update; it blocks both velocity writes and Move.
        /// </summary>
        private bool isInCoolTime = false;


        private float FlippedTime = 0f;

        protected bool isInitialized = false;


        /// <summary>
        /// Starts at 0, so the first Update plays the voice right away.
        /// </summary>
        private float RandomSoundPlayTime;


        private Vector2 StartPosition;

        /// <summary>
        /// Both are written by Move and consumed in FixedUpdate. The impulse is cleared after use,
        /// but the horizontal value is kept.
        /// </summary>
        private Vector2 UpdateImpulseForce;
        private float UpdateMovementHorizontal;

        public override ActionInfo ActionInfo => PlayerSystem.PossessableDefaultAction;


        public EffectStateMask Effects { get; private set; }

        private void Start()
        {
        }

        private void Update()
        {
            //ランダムな鳴き声再生
            if (RandomSoundPlayTime <= Time.time)
            {
                RandomSoundSource.PlayOneShot(RandomSound);
                // The next play time is drawn uniformly around RandomSoundInterval, half the range
                // either side.
                RandomSoundPlayTime = Time.time + Random.Range(RandomSoundInterval - RandomSoundIntervalRange * 0.5f, RandomSoundInterval + RandomSoundIntervalRange * 0.5f);
            }


            //クールタイム処理
            if (CoolTimer > 0f)
            {
                // In the frame the timer drops below zero, the flag is set here and then cleared
                // just below. The timer is clamped to 0 so later frames skip both blocks.
                CoolTimer -= Time.deltaTime;

                //クールタイム開始
                isInCoolTime = true;
            }

            //クールタイム終わり
            if (CoolTimer < 0f)
            {
                CoolTimer = 0f;

                //フラグ解除
                isInCoolTime = false;
            }


            //ドロップ
            if (DropAttack)
            {
                // The VFX emits only while the drop attack is active.
                DropAttackEffect.SetFloat("Rate", 1);
            }
            else
            {
                DropAttackEffect.SetFloat("Rate", 0);
            }
        }

        void FixedUpdate()
        {
            // Before initialization _Rigidbody2D is still null, so physics is skipped.
            if (!isInitialized)
            {
                return;
            }


            //クールタイムでないなら移動可
            if (!isInCoolTime)
            {
                // The axis value is used directly as speed in units per second. While Move is
                // skipped, the last value is kept and resumes when the cooldown ends.
                _Rigidbody2D.velocity = new Vector2(UpdateMovementHorizontal, _Rigidbody2D.velocity.y);
            }

            _Rigidbody2D.AddForce(UpdateImpulseForce, ForceMode2D.Impulse);
            UpdateImpulseForce = Vector2.zero;

            //ドロップアタック
            if (DropAttack)
            {
                //接地判定
                bool isHit = false;
                // A new buffer is made on each physics step; only the first 20 contacts are
                // examined.
                ContactPoint2D[] cts = new ContactPoint2D[20];
                int contactCount = _Rigidbody2D.GetContacts(cts);
                for (int i = 0; i < contactCount; i++)
                {
                    // Any contact with a positive normal y counts as ground for ending the drop.
                    if (cts[i].normal.y > 0.0f)
                    {
                        isHit = true;
                        break;
                    }
                }


                // The drop also ends once vertical speed is no longer negative. Operate's -0.1
                // start keeps this from firing on the first step.
                if (isHit || _Rigidbody2D.velocity.y > -Mathf.Epsilon)
                {
                    InteractionEffectSpawner.Instance.ShakeCamera(1, true);
                    //影響を受ける対象を取得
                    var results = Physics2D.OverlapCircleAll(FootPosition.position, 0.5f,
                            DropAttackTarget);

                    // GetComponent is called on each collider's own object, within 0.5 units of
                    // FootPosition.
                    for (int i = 0; i < results.Length; i++)
                    {
                        IDamageable damageable = results[i].GetComponent<IDamageable>();
                        if (damageable != null)
                        {
                            // Unpossessed or non-Friend souls give Enemy, which this class's own
                            // Attack rejects. So only a Friend-possessed drop damages other
                            // Alphas.
                            damageable.Attack(new Attack()
                            {
                                Owner = gameObject,
                                Power = 1,
                                OwnerEntityType = CurrentSoul?.SoulType == SoulType.Friend ? EntityType.Friend : EntityType.Enemy
                            });
                        }
                    }

                    DropAttack = false;
                }

                // This push also runs on the step the attack lands.
                _Rigidbody2D.AddForce(new Vector2(0f, -DropAttackForce));
            }
        }

        private void OnEnable()
        {
            if (InitializeOnEnable)
            {
                // Reaching this again after respawn's SetActive(true) does nothing, because of the
                // isInitialized guard.
                InternalInitialize();
            }
        }


        private void OnDrawGizmosSelected()
        {
            // The gizmo shows the 0.5 drop-attack radius, not FootRadius.
            Gizmos.DrawWireSphere(FootPosition.position, 0.5f);
        }


        public bool Attack(Attack attack)
        {
            if (attack.OwnerEntityType == EntityType.Enemy)
            {
                return false;
            }

            // Stops its own drop attack, which is caught by its own overlap, from hurting it.
            if (attack.Owner == gameObject)
            {
                return false;
            }

            // The knockback direction follows the attacker's x scale. Because Move gives a
            // right-moving Alpha scale -1, a hit from it pushes toward -x.
            _Rigidbody2D.MovePosition(transform.position +
                                      (attack.Owner.transform.localScale.x > 0
                                          ? new Vector3(0.5f, 0, 0)
                                          : new Vector3(-0.5f, 0, 0)));
            // A 1 s lock that Update counts down, blocking movement.
            CoolTimer = 1.0f;
            HP -= attack.Power * (1 / (Defense + 1));

            InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);
            HPCheck();
            return true;
        }

        public UniTask Initialize()
        {
            // With InitializeOnEnable set, OnEnable has already done the work, so this call does
            // nothing.
            if (!InitializeOnEnable)
            {
                InternalInitialize();
            }


            return UniTask.CompletedTask;
        }

        private void InternalInitialize()
        {
            if (isInitialized) return;
            _Rigidbody2D = GetComponent<Rigidbody2D>();
            HP = DefaultHP;
            // Saved here so a respawn returns the body to where it was first initialized.
            StartPosition = transform.position;
            isInitialized = true;
        }


        public override bool Possess(ISoul soul)
        {
            // The meter shader value changes only when the base possession succeeds.
            bool result = base.Possess(soul);
            if (result && soul is PlayerSubject)
            {
                _SpriteRenderer.material.SetFloat("_MeterValue", 1);
            }

            return result;
        }

        public override bool Leave(ISoul soul)
        {
            bool result = base.Leave(soul);
            if (result && soul is PlayerSubject)
            {
                _SpriteRenderer.material.SetFloat("_MeterValue", 0);
            }

            return result;
        }

        public override void Operate(OperationInput _operation)
        {
            if (!isInitialized)
            {
                return;
            }


            if (!isInCoolTime && !DropAttack)
            {
                Move(_operation);
            }


            // Checked outside the cooldown test, so a drop can start during hit cooldown, though
            // not during another drop.
            if (_operation.Act1.ButtonDown && !DropAttack)
            {
                //攻撃
                DropAttack = true;
                // A small downward velocity so FixedUpdate's landing check does not end the drop
                // on its first step.
                _Rigidbody2D.velocity = new Vector2(0, -0.1f);
            }
        }

        private void Move(OperationInput _operation)
        {
            //移動系
            if (_operation.Jump.ButtonDown && GroundCheck())
            {
                _Rigidbody2D.velocity = new Vector2(_Rigidbody2D.velocity.x, 0);
                // Stored as an impulse for FixedUpdate to apply once.
                UpdateImpulseForce = new Vector2(0f, JumpForce);
            }

            UpdateMovementHorizontal = _operation.HorizontalAxis;


            //反転
            if (Time.time - FlippedTime >= FlipInterval)
            {
                // Left input sets x scale 1 and _NormalInvert 1, and right input mirrors both with
                // -1. Zero input leaves the facing unchanged.
                if (UpdateMovementHorizontal < 0)
                {
                    transform.localScale = new Vector3(1, 1, 1);
                    _SpriteRenderer.material.SetFloat("_NormalInvert", 1);
                    FlippedTime = Time.time;
                }

                if (UpdateMovementHorizontal > 0)
                {
                    transform.localScale = new Vector3(-1, 1, 1);
                    _SpriteRenderer.material.SetFloat("_NormalInvert", -1);
                    FlippedTime = Time.time;
                }
            }
        }

        private bool GroundCheck()
        {
            var cols =
                Physics2D.OverlapCircleAll(FootPosition.position, FootRadius, GroundLayer);
            bool result = false;
            foreach (var col in cols)
            {
                // Excludes only this GameObject, so colliders on child objects still count as
                // ground.
                if (col.gameObject != gameObject)
                {
                    result = true;
                }
            }

            return result;
        }

        private void HPCheck()
        {
            if (HP <= 0f)
            {
                InteractionEffectSpawner.Instance.SpawnExplosion(transform.position);

                // Guarded by SoulTipCount, so after the first death, when the count is reset to 0,
                // a respawned body drops neither a screw nor tips.
                if (SoulTipCount > 0 && UnityEngine.Random.Range(0, 1f) <= 0.3f)
                {
                    InteractionEffectSpawner.Instance.SpawnFieldItem(transform.position, "Screw", 1);
                }


                for (int i = 0; i < SoulTipCount; i++)
                {
                    //撃墜時出てくるソウルチップ
                    float firstAngle = Random.Range(0, 2 * Mathf.PI);


                    float diffuseDistance = Random.Range(SoulTipDiffuseMin, SoulTipDiffuseMax);
                    // Spawned at z -4 relative to the body, with a random direction from 0 to 2π
                    // and an impulse of diffuseDistance.
                    GameObject entity = GameObject.Instantiate(SoulTip, transform.position + new Vector3(0, 0, -4f),
                        Quaternion.identity);

                    entity.GetComponent<Rigidbody2D>().AddForce(
                        Quaternion.Euler(new Vector3(0, 0, firstAngle * Mathf.Rad2Deg)) * (diffuseDistance * Vector2.right), ForceMode2D.Impulse);
                }

                // Zeroed so later deaths of a respawned body spawn no tips.
                SoulTipCount = 0;

                if (Respawn)
                {
                    //リスポーン
                    HP = DefaultHP;
                    transform.position = StartPosition;
                    // HP and position are reset before deactivation. After 2 s a charge effect
                    // appears at StartPosition, and 2 s later the body is reactivated and the
                    // effect's rate is set to 0.
                    gameObject.SetActive(false);

                    Observable.Timer(System.TimeSpan.FromSeconds(2), Scheduler.MainThread)
                        .Subscribe(_ =>
                        {
                            var entity = GameObject.Instantiate(RespawnChargeEffect,
                                new Vector3(StartPosition.x, StartPosition.y, -5f), Quaternion.identity);

                            Observable.Timer(System.TimeSpan.FromSeconds(2), Scheduler.MainThread)
                                .Subscribe(__ =>
                                {
                                    gameObject.SetActive(true);
                                    entity.GetComponent<UnityEngine.VFX.VisualEffect>().SetFloat("Rate", 0);
                                });
                        });
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }


        public override void Act()
        {
            // Asks the current player subject to start possessing this body.
            PlayerSystem.CurrentPlayerSubject.RequestStartPossession(this);
        }
    }
}
