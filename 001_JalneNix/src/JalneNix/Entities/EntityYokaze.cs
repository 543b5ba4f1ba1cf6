/*
 * Body that a PlayerSubject soul possesses and steers with platformer movement, jumps, combo
 * slashes and damage. Input reaches Operate through OperatePossessable, or as plain input from
 * LateUpdate when nothing arrived that frame. Operate runs Movement, which builds UpdateForce and
 * applies jump impulses, and then Action, which spawns slashes. FixedUpdate adds extra gravity and
 * UpdateForce and sends the soul back when opposing contact impulses show the body being crushed.
 * Initialize must run first, since Possess, Leave and Movement use the cached components without
 * checks.
 */
using Cysharp.Threading.Tasks;
using Seldemex.Utilities;
using UniRx;
using UnityEngine;
using JalneNix.Interaction;
using JalneNix.Operation;
using AK.Wwise;

namespace JalneNix.Entities
{
    /// <summary>
    /// 憑依されている時以外に操作できるやつ
    /// </summary>
    [RequireComponent(typeof(Animator), typeof(Rigidbody2D), typeof(SpriteRenderer))]
    public class EntityYokaze : MonoBehaviour, IPossessable, IOperatable, IActable, IInitializable, IDamageable
    {
        /// <summary>
        /// True for attackComboGrace seconds after the last slash, and false until the first one
        /// because timeAttacked starts at negative infinity. With grace 0.5 and a slash at 10.0,
        /// the combo holds until 10.5.
        /// </summary>
        private bool isInCombo => Time.time - timeAttacked < attackComboGrace;

        /// <summary>
        /// GetContacts fills at most these 20 entries, so further contacts in a step are not seen
        /// by the crush check.
        /// </summary>
        private readonly ContactPoint2D[] contacts = new ContactPoint2D[20];

        [SerializeField] private Transform FootPosition;
        [SerializeField] private LayerMask Ground;
        private int comboCount;//暫定

        private int contactCount;

        /// <summary>
        /// Starts high so the body is not invulnerable at first. Attack zeroes it and FixedUpdate
        /// counts it up; while it is at most DamageCoolTime, hits are ignored and the sprite
        /// flashes.
        /// </summary>
        private float DamageCoolTimer = 1000f; //ダメージフレックス用。

        /// <summary>
        /// Subscription to the tracked liftable's position stream, disposed and replaced when
        /// GroundCheck switches liftables.
        /// </summary>
        private System.IDisposable CurentLiftableSubscription;

        private ILiftable CurrentLiftable;

        private int FootSoundCount;

        /// <summary>
        /// Refilled to 5 on each ground jump. Each in-air combo slash spends one, and Action
        /// refuses air slashes at 0.
        /// </summary>
        private int inAirComboRemains;
        /// <summary>
        /// Set when a slash is pressed during cooldown, so it fires on a later Operate once
        /// cooldown ends, with no second press.
        /// </summary>
        private bool isAct1Reserved;

        private bool IsInDebugMode;

        private bool isJumpCanceling; //Aボタンを離した後
        private bool isJumpFunbaring; //Aボタンを押した後かつ離す前

        private bool IsLastAttackHit;

        private Vector2 LiftableTempPosition;

        private Vector2 UpdateForce;

        /// <summary>
        /// Set by Operate and cleared in LateUpdate, so LateUpdate can tell whether any input came
        /// this frame.
        /// </summary>
        private bool operatedInCurrentFrame;

        private float timeAttacked = float.NegativeInfinity;

        /// <summary>
        /// Seconds since a buffered air jump press; 60 means nothing is pending. A fired jump sets
        /// it to JumpGrace + 0.1, which spends the buffer.
        /// </summary>
        private float timeSinceJumpButtonDown = 60.0f;
        private int jumpCount;
        /// <summary>
        /// A ground jump leaves jumpCount at 1, which allows one air jump. Walking off a ledge
        /// keeps it at 0, which allows two air jumps; the first of these posts the ground jump
        /// sound without the particle.
        /// </summary>
        private readonly int maximumJumpCount = 2;

        /// <summary>
        /// Ground state from the previous Movement call, compared with the current one to detect
        /// the landing frame.
        /// </summary>
        private bool tempIsGrounded;
        private Animator _Animator;

        [SerializeField] private float MaxSpeed = 1f; //これ以上は走らん（横）
        [SerializeField] private float SpeedForce = 1f; //加速力
        [SerializeField] private float BrakeForce = 1f; //地面にいる時のブレーキ力
        [SerializeField] private float JumpForce = 1f;
        [SerializeField, Range(0.0f, 1.0f)] private float MobilityInAir = 0.2f; //空中での機動性
        [SerializeField, Range(0.0f, 1.0f)] private float JumpGrace = 0.2f; //Aボタン押してから離すまでのグレース（秒）
        [SerializeField] private float JumpCancelingGravityMultiplier = 2f; //ジャンプ終了後の重力
        [SerializeField] private float AdditiveGravity = 9.8f;
        [SerializeField] private float FootRadius = 1f; //地面判定用の円の半径m
        [SerializeField] private float attackCoolTime = 0.2f; //攻撃後のクールタイム（秒）
        [SerializeField] private float attackComboGrace = 0.5f; //コンボ判定が出ている時間
        [SerializeField] private float DamageCoolTime = 2f; //ダメージフレックス用。
        private Rigidbody2D _Rigidbody2D;
        private SpriteRenderer _SpriteRenderer;
        [SerializeField] AudioSource FootSoundSource;
        [SerializeField] AudioSource DamageSoundSource;
        [SerializeField] private string MaterialFillPropertyName="_Fill";
        TimeManager timeManager;
        SaveSystem saveSystem;
        [SerializeField] AudioClip[] FootSound;
        [SerializeField] AudioClip DamageSound;
        [SerializeField] private AK.Wwise.Event footStepSound;
        [SerializeField] private AK.Wwise.Event damageSound;


        [SerializeField] private GameObject[] SlashEffects;
        [SerializeField] private float Defense;
        [SerializeField] private ParticleSystem doubleJumpEffect;

        [SerializeField] private AK.Wwise.Event evGroundJump;
        [SerializeField] private AK.Wwise.Event evAirJump;
        [SerializeField] private AK.Wwise.Event evAttackNormal;
        [SerializeField] private AK.Wwise.Event evAttackStrong;

        private void Update()
        {
            // The jump buffer ages only while the body is possessed. Without a soul, any pending
            // force is cleared so it cannot carry over.
            if (CurrentSoul != null)
            {
                timeSinceJumpButtonDown += Time.deltaTime;
            }
            else
            {
                UpdateForce = Vector2.zero;
            }

            // Time.time % 0.05 < 0.025 toggles the fill every 25 ms, which gives 20 flashes a
            // second for the length of the cooldown.
            if (DamageCoolTimer <= DamageCoolTime)
            {
                if(_SpriteRenderer)
                _SpriteRenderer.material.SetFloat(MaterialFillPropertyName, Time.time % 0.05f < 0.025f ? 1 : 0);
            }
            else
            {
                if(_SpriteRenderer)
                _SpriteRenderer.material.SetFloat(MaterialFillPropertyName, 0);
            }

            // Movement skips animator updates while the sequence is frozen, so neutral airborne
            // values are set here instead.
            if (TimeManager.IsGameSequenceFreezed) SetAnimatorParamatersPlain();

        }

        private void FixedUpdate()
        {
            // Counted in fixed steps, so the damage cooldown follows physics time.
            DamageCoolTimer += Time.fixedDeltaTime;
            if (CurrentSoul != null && _Rigidbody2D)
            {
                //物理演算
                if (isInCombo)
                {
                    // During a combo the extra gravity is off. If the last slash hit, an upward
                    // force of 5 × mass, an acceleration of 5, keeps the body floating while
                    // chaining.
                    if (IsLastAttackHit)
                        _Rigidbody2D.AddForce(new Vector2(0f, 5f * _Rigidbody2D.mass));
                }
                else
                {
                    // Extra downward acceleration, scaled by mass so weight does not change it.
                    // After a jump cancel it is multiplied, e.g. 9.8 × 2 = 19.6.
                    var upperlimit = -(isJumpCanceling
                        ? AdditiveGravity * JumpCancelingGravityMultiplier
                        : AdditiveGravity);
                    _Rigidbody2D.AddForce(new Vector2(0f, upperlimit * _Rigidbody2D.mass));
                }

                // Continuous force built by the latest Movement call.
                _Rigidbody2D.AddForce(UpdateForce);

                //クラッシュ判定
                contactCount = _Rigidbody2D.GetContacts(contacts);
                // Crush check: each contact normal is scaled by its impulse, and the pushes on
                // each axis are summed separately per sign as positive totals.
                var totalPositive = 0f;
                var totalIncomingPositive = 0f;
                var wentToNegative = false;

                var totalNegative = 0f;
                var totalIncomingNegative = 0f;
                var wentToPositive = false;

                for (var cIndex = 0; cIndex < contactCount; cIndex++)
                {
                    var normal = contacts[cIndex].normal * contacts[cIndex].normalImpulse;
                    var normalX = normal.x;
                    var normalY = normal.y;
                    // Only a Rigidbody2D on the contacted collider's own object counts. A contact
                    // without one still adds to the totals but cannot set the moving flags.
                    var collider = contacts[cIndex].collider.gameObject.GetComponent<Rigidbody2D>();

                    if (normalX > 0)
                    {
                        //相手からの力がぶつかってくる
                        if (collider && collider.velocity.x > 0)
                        {
                            //かつ、相手の方向とも一致している
                            wentToNegative = true;
                        }

                        totalPositive += normalX;
                    }

                    if (normalX < 0)
                    {
                        //相手からの力がぶつかってくる
                        if (collider && collider.velocity.x < 0)
                        {
                            //かつ、相手の方向とも一致している
                            wentToNegative = true;
                        }

                        totalNegative -= normalX;
                    }

                    if (normalY > 0)
                    {
                        if (collider && collider.velocity.y > 0)
                        {
                            wentToPositive = true;
                        }

                        totalIncomingPositive += normalY;
                    }

                    if (normalY < 0)
                    {
                        if (collider && collider.velocity.y < 0)
                        {
                            wentToPositive = true;
                        }

                        totalIncomingNegative -= normalY;
                    }
                }

                // Ejects when both sides of one axis push with total impulse above 1 and some
                // contacting body moves along its push. For example, x impulses of 1.5 and 2.0,
                // with the body on the +x side moving in +x, trigger it.
                if (wentToNegative && totalPositive > 1f && totalNegative > 1f ||
                    wentToPositive && totalIncomingPositive > 1f && totalIncomingNegative > 1f)
                {
                    //横でおしだされたか上からつぶされた
                    if (CurrentSoul is PlayerSubject)
                        ((PlayerSubject) CurrentSoul).BackToDefaultBody();
                }
            }
        }

        private void OnDrawGizmos()
        {
            // Draws the contacts from the last physics step in which the body was possessed, as
            // impulse-scaled rays.
            for (var cIndex = 0; cIndex < contactCount; cIndex++)
            {
                Gizmos.DrawRay(contacts[cIndex].point, contacts[cIndex].normal * contacts[cIndex].normalImpulse);
            }
        }

        #region Interaction

        /// <summary>
        /// HP is stored in the save context, and writes round up, so 5 − 0.5 = 4.5 stores 5.
        /// </summary>
        public float HP
        {
            get => SaveSystem.GameContext.s_PlayerInfo.PlayerHP;
            set => SaveSystem.GameContext.s_PlayerInfo.PlayerHP = Mathf.CeilToInt(value);
        }

        public EffectStateMask Effects { get; private set; }

        /// <summary>
        /// よかぜは同じような動作のためアップキャスト前の値で実装する
        /// </summary>
        /// <param name="attack"></param>
        /// <returns></returns>
        public bool Attack(Attack attack)
        {
            // Hits during cooldown and friendly attacks return false, so the caller can tell that
            // no damage landed.
            if (DamageCoolTimer <= DamageCoolTime) return false;
            if (attack.OwnerEntityType == EntityType.Friend) return false;
            InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);
            // Damage is Power / (Defense + 1): power 2 with defense 1 deals 1, and defense 0 deals
            // full power.
            HP -= attack.Power * (1f/ (Defense+1f));
            DamageSoundSource.PlayOneShot(DamageSound);
            damageSound.Post(gameObject);
            // Starts the invulnerability window and the flash.
            DamageCoolTimer = 0f;
            return true;
        }

        #endregion

        #region Initialize

        public UniTask Initialize()
        {
            // Caches the components that Possess, Leave and Movement use directly.
            _Animator = GetComponent<Animator>();
            _Rigidbody2D = GetComponent<Rigidbody2D>();
            _SpriteRenderer = GetComponent<SpriteRenderer>();
            return UniTask.CompletedTask;
        }

        #endregion

        #region IOperatable Implementation

        public Vector2 Position => transform.position;

        #endregion

        #region IPossessable Implementation

        public ISoul CurrentSoul { get; private set; }

        public IPossessableInfo PossessableInfo => null;

        public void OperatePossessable(ISoul soul, OperationInput operation)
        {
            // Input from any soul other than the possessor is ignored.
            if (soul == CurrentSoul) Operate(operation);
        }

        public float Highlight { get; set; }

        /// <summary>
        /// Only PlayerSubject souls are accepted. The body becomes dynamic, and the soul is told it
        /// possessed the body before it gains authority.
        /// </summary>
        public bool Possess(ISoul soul)
        {
            if (soul is PlayerSubject)
            {
                CurrentSoul = soul;

                _Rigidbody2D.isKinematic = false;

                soul.OnPossessed(this);
                soul.OnAuthorityAcquired(this);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Leave(ISoul soul)
        {
            // Leaving clears the jump buffer, halts the body, freezes it as kinematic and resets
            // the animator. It then notifies the soul in the reverse order of Possess: authority
            // lost, then kicked.
            if (soul == CurrentSoul)
            {
                //キック処理
                CurrentSoul = null;

                timeSinceJumpButtonDown = 60.0f;
                _Rigidbody2D.velocity = Vector2.zero;
                _Rigidbody2D.isKinematic = true;
                SetAnimatorParamatersPlain();

                soul.OnAuthorityLost(this);
                soul.OnKicked(this);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Operate(OperationInput _operation)
        {
            operatedInCurrentFrame = true;

            // Debug mode moves the transform directly by the axes on each call and bypasses
            // physics, which SwitchToDebugMode has turned off.
            if (IsInDebugMode)
            {
                transform.position += new Vector3(_operation.HorizontalAxis, _operation.VerticalAxis, 0);
                return;
            }
            else
            {
                // While time is stopped, movement is skipped but slashes are still handled.
                if (Time.timeScale > 0) Movement(_operation);
                Action(_operation);
            }
        }

        private void LateUpdate()
        {
            // Feeds neutral input when nothing operated the body this frame, so braking and the
            // jump state still update.
            if (!operatedInCurrentFrame) Operate(OperationInput.Plain);

            operatedInCurrentFrame = false;
        }

        #endregion

        private void SetAnimatorParamatersPlain()
        {
            // Grounded false, speed 0 and VSpeed -1 are the airborne idle values used while frozen
            // or after Leave.
            if (_Animator)
            {
                _Animator.SetBool("isGrounded", false);
                _Animator.SetFloat("Speed", 0);
                _Animator.SetFloat("VSpeed", -1);
            }
        }

        private void Action(OperationInput _operation)
        {
            // Handles a fresh press or a reserved one; slashing in the air needs combo stock left.
            if (_operation.Act1.ButtonDown || isAct1Reserved)
            {
                var isGrounded = GroundCheck();
                var isProceed = isGrounded || inAirComboRemains > 0;
                // Past cooldown, a slash within the combo grace advances the combo and spends
                // stock in the air. Otherwise the combo restarts at 0.
                if (Time.time - timeAttacked > attackCoolTime & isProceed)
                {
                    isAct1Reserved = false;
                    if (isInCombo)
                    {
                        comboCount++;
                        if (!isGrounded) inAirComboRemains--;
                    }
                    else
                    {
                        comboCount = 0;
                    }

                    // The slash prefab cycles through SlashEffects by combo count. It spawns one
                    // unit ahead in the facing direction and is mirrored to match.
                    var slash = Instantiate(SlashEffects[comboCount % SlashEffects.Length],
                        transform.position + (transform.localScale.x > 0
                            ? new Vector3(1f, 0f, 0f)
                            : new Vector3(-1f, 0f, 0f)), Quaternion.identity);
                    slash.transform.localScale =
                        transform.localScale.x > 0 ? Vector3.one : new Vector3(-1f, 1f, 1f);
                    var attackUnit = slash.GetComponent<AttackUnit>();
                    // A friendly attack of power 1 on the Physical and Spritual layers. Whether it
                    // hit drives the float force in FixedUpdate.
                    attackUnit.Initialize(new Attack()
                        {
                            Effects = 0, Owner = gameObject, Power = 1f, OwnerEntityType = EntityType.Friend
                        }, 1f, LayerMask.GetMask("Physical", "Spritual"),
                        destroyOnNoHit: true);
                    IsLastAttackHit = attackUnit.Execute();
                    // Each slash stops the body and lunges it 0.2 to 0.55 units forward.
                    _Rigidbody2D.velocity = new Vector2(0f, 0f);
                    var val = Random.Range(0.2f, 0.55f);
                    _Rigidbody2D.MovePosition(transform.position +
                                              (transform.localScale.x > 0
                                                  ? new Vector3(val, 0f, 0f)
                                                  : new Vector3(-val, 0f, 0f)));
                    timeAttacked = Time.time;
                    
                    // The prefab at index 3, the fourth in the cycle, gets the strong sound. With
                    // fewer than four prefabs only the normal sound plays.
                    if (comboCount % SlashEffects.Length == 3)
                    {
                        evAttackStrong.Post(gameObject);
                    }else{
                        evAttackNormal.Post(gameObject);
                    }
                }
                else if (isProceed)
                {
                    // A press within cooldown is reserved. With cooldown 0.2, a press 0.1 s after
                    // a slash fires on the first Operate past 0.2 s.
                    isAct1Reserved = true;
                }
            }
        }

        #region Movements

        private void Movement(OperationInput _operation)
        {
            UpdateForce = Vector2.zero;
            var isGrounded = GroundCheck();
            // In the air, forces are scaled by MobilityInAir, which defaults to 0.2.
            var Mobility = isGrounded ? 1 : MobilityInAir;
            // jumpCount resets only on the frame the body goes from airborne to grounded.
            if (!tempIsGrounded & isGrounded) jumpCount = 0;
            //着地した時にジャンプカウントを0にする

            //ジャンプボタン、コルーチンと状態フラグで書くより見やすい気がする。
            var isJump = false;
            // No jumping during a combo.
            if (!isInCombo)
            {
                //地面にいる時ならどんな時でもジャンプ可
                //maximumJumpCountを上回らない時もジャンプ可
                // A press in the air sets the buffer to 0 below, so a press up to JumpGrace
                // seconds before landing still jumps on touchdown.
                if (timeSinceJumpButtonDown <= JumpGrace || _operation.Jump.ButtonDown)
                {
                    // A ground jump resets the count and refills the air combo stock to 5.
                    if (isGrounded)
                    {
                        jumpCount = 0;
                        inAirComboRemains = 5;
                        isJump = true;
                    }
                    else if (jumpCount < maximumJumpCount)
                    {
                        isJump = true;
                    }
                }

                if (isJump)
                {
                    // Vertical velocity is zeroed first, so every jump impulse gives the same rise
                    // even while falling.
                    _Rigidbody2D.velocity = new Vector2(_Rigidbody2D.velocity.x, 0);
                    _Rigidbody2D.AddForce(new Vector2(0f, JumpForce), ForceMode2D.Impulse);
                    _Animator.SetTrigger("Jump");
                    isJumpFunbaring = true;
                    isJumpCanceling = false;
                    // Spends the buffer so the same press cannot trigger another jump.
                    timeSinceJumpButtonDown = JumpGrace + 0.1f;

                    // A jumpCount above 0 marks an air jump, which gets the particle and the air
                    // sound.
                    if (jumpCount > 0)
                    {
                        doubleJumpEffect.Emit(1);
                        evAirJump.Post(gameObject);
                    }
                    else
                    {
                        evGroundJump.Post(gameObject);
                    }
                    jumpCount++;
                }
            }
            // Buffered only in the air, for a press that did not jump above.
            if (_operation.Jump.ButtonDown && !isGrounded && !isJump) //地面にいない時は取り除く（地面接触時への対策にもなる）
                timeSinceJumpButtonDown = 0f;

            


            // While the flag is set and the body still rises faster than 0.1, releasing the button
            // starts a cancel, which raises the extra gravity in FixedUpdate. Once the body is not
            // rising, the flag simply clears.
            if (isJumpFunbaring && timeSinceJumpButtonDown > 0.01f)
            {
                //ジャンプボタンを押下しておりかつ経過時間が0.01秒以上経過した時（直ジャンプ防止）

                //Aボタンを離す前、キャンセルもされていない状態
                //いわゆる空Dや空中二段ジャンプ。
                //AボタンDown後Jumpグレース内はいつ離されても問題なくジャンプが発生する。

                if (_Rigidbody2D.velocity.y > 0.1f)
                {
                    //Aを押しはじめから速度がプラスでない時はジャンプではない

                    if (!_operation.Jump.Button)
                    {
                        //Aボタンが押されていない時
                        isJumpCanceling = true;
                        isJumpFunbaring = false;
                    }
                }
                else
                {
                    isJumpFunbaring = false; //Aボタンの押下を検知した直後ならこのルートに行かないので威力増可能
                }
            }

            // The cancel ends when upward speed drops below 0.1, which restores normal extra
            // gravity.
            if (isJumpCanceling && _Rigidbody2D.velocity.y < 0.1f)
            {
                isJumpCanceling = false;
            }


            tempIsGrounded = isGrounded;

            var currentSpeed = _Rigidbody2D.velocity.x;
            // A 0.01 deadzone sets facing. Flipping the scale mirrors the sprite and the slashes,
            // and _NormalInvert keeps the material's normals matching.
            if (_operation.HorizontalAxis > 0.01f)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
                _SpriteRenderer.material.SetFloat("_NormalInvert", 1f);
            }
            else if (_operation.HorizontalAxis < -0.01f)
            {
                transform.localScale = new Vector3(-1f, 1f, 1f);
                _SpriteRenderer.material.SetFloat("_NormalInvert", -1f);
            }



            // No steering or braking during a combo, so the slash lunge is not countered.
            if (!isInCombo)
            {
                if (_operation.HorizontalAxis > 0 && currentSpeed < MaxSpeed)
                {
                    // Acceleration fades near MaxSpeed: damper = (MaxSpeed − v) / (2·MaxSpeed),
                    // clamped to [0.2, 1]. With MaxSpeed 4, v = 0 gives 0.5, v = −4 gives 1, and v
                    // = 3.2 gives 0.1, which is raised to 0.2.
                    var damper = MaxSpeed - currentSpeed;
                    damper /= MaxSpeed * 2f;
                    damper = Mathf.Clamp(damper, 0.2f, 1f);
                    UpdateForce += new Vector2(SpeedForce * Mobility * damper, 0f);
                }
                else if (_operation.HorizontalAxis < 0 && currentSpeed > -MaxSpeed)
                {
                    // Mirror of the rightward case: with MaxSpeed 4, v = 0 gives 0.5 and v = 4
                    // gives 1.
                    var damper = MaxSpeed + currentSpeed;
                    damper /= MaxSpeed * 2f;
                    //逆方向へは倍のダンプが働くと考えられる。よって逆のマイナスで評価する必要がある。
                    damper = Mathf.Clamp(damper, 0.2f, 1f);
                    UpdateForce += new Vector2(-SpeedForce * Mobility * damper, 0f);
                }
                else if (Mathf.Abs(currentSpeed) > 0)
                {
                    // Reached with no input, or when already at top speed in the pressed
                    // direction. Holding a direction within 0.5 of MaxSpeed applies only a light
                    // brake of |MaxSpeed − |v|| × BrakeForce × Mobility × 0.18: MaxSpeed 4, v =
                    // 4.3 and BrakeForce 1 on the ground give −0.054.
                    if (_operation.HorizontalAxis != 0 && (MaxSpeed - Mathf.Abs(currentSpeed)) < 0.5)
                    {
                        var axis = currentSpeed > 0 ? 1f : -1f;
                        UpdateForce += new Vector2((Mathf.Abs(MaxSpeed - Mathf.Abs(currentSpeed)) * axis * -BrakeForce * Mobility) * 0.18f, 0f);//不本意なダッシュからのブレーキを抑止
                    }
                    else
                    {
                        // Otherwise braking is proportional to the current speed.
                        UpdateForce += new Vector2(currentSpeed * -BrakeForce * Mobility, 0f);
                    }
                }
            }
            if (TimeManager.IsGameSequenceFreezed) return; //デバッグ情報を破壊しないよう、アニメーションの設定はしない。
            _Animator.SetBool("isGrounded", isGrounded);
            // The animator's Speed is horizontal speed divided by 5; VSpeed is 0 on the ground.
            _Animator.SetFloat("Speed", Mathf.Abs(currentSpeed/5));
            _Animator.SetFloat("VSpeed", isGrounded ? 0f : _Rigidbody2D.velocity.y);
        }

        #endregion

        #region OverLayImplementation

        /// <summary>
        /// 地面に足をついているかを判定する。足の位置に判定用の円を設置し、Groundラベルのついているレイヤーだけを判定する。
        /// </summary>
        /// <returns></returns>
        private bool GroundCheck()
        {
            // Any collider in the mask other than the body's own counts as ground.
            var cols = Physics2D.OverlapCircleAll(FootPosition.position, FootRadius, Ground);
            var HitsCurrentliftable = false;
            ILiftable Liftable = null;
            var IsGround = false;
            foreach (var col in cols)
            {
                if (col.gameObject != gameObject)
                    IsGround = true;

                // Also tracks a liftable under the feet. If the current one is still touched it is
                // kept; otherwise the last other liftable found becomes current.
                var l = col.gameObject.GetComponent(typeof(ILiftable)) as ILiftable;
                if (l != null)
                {
                    if (l == CurrentLiftable)
                    {
                        HitsCurrentliftable = true;
                    }
                    else
                    {
                        Liftable = l;
                    }
                }
            }

            if (!HitsCurrentliftable)
            {
                if (Liftable != null)
                {
                    // Switching zeroes horizontal velocity and replaces the subscription. It
                    // records the liftable's position, raised by a tenth of FootRadius, as the
                    // reference for ProcessLiftable.
                    _Rigidbody2D.velocity = new Vector2(0f, _Rigidbody2D.velocity.y);
                    //乗り継ぐときに勢いが途切れるのを防ぐ
                    CurentLiftableSubscription?.Dispose();
                    CurrentLiftable = Liftable;
                    CurentLiftableSubscription =
                        CurrentLiftable.UpdatePosition.Subscribe(ProcessLiftable);
                    //位置更新使用する
                    var pos = (Vector2) ((CurrentLiftable as MonoBehaviour).transform.position +
                                         new Vector3(0f, FootRadius * 0.1f, 0f));
                    //Sukoshi Ageru
                    LiftableTempPosition = pos;
                }
                else
                {
                    // With no liftable touched, the reference is cleared. The old subscription
                    // stays, but ProcessLiftable ignores its updates while CurrentLiftable is
                    // null.
                    CurrentLiftable = null;
                }
            }

            return IsGround;
        }

        private void ProcessLiftable(Vector3 Pos)
        {
            if (CurrentLiftable != null)
            {
                // Carries the body horizontally by the liftable's movement since the last update:
                // a move from x 3.0 to 3.2 shifts it 0.2. Vertical motion is left to physics.
                var pos = (Vector2) Pos;
                var diff = pos - LiftableTempPosition;
                transform.position += new Vector3(diff.x, 0f, 0f);
                LiftableTempPosition = pos;
            }
        }

        #endregion

        #region animation events

        public void PlayFootSound()
        {
            footStepSound.Post(gameObject);
        }

        #endregion

        #region DebugOnly

        public void SwitchToDebugMode()
        {
            // Physics simulation is off in debug mode, so Operate's direct moves are not fought,
            // and it turns back on when leaving debug mode.
            IsInDebugMode = !IsInDebugMode;
            if (IsInDebugMode)
            {
                _Rigidbody2D.simulated = false;
            }
            else
            {
                _Rigidbody2D.simulated = true;
            }
        }

        protected TimeManager TimeManager
        {
            get
            {
                // Looked up on first use and cached; SaveSystem below works the same way.
                if (timeManager == null)
                {
                    timeManager = SubsystemManager.GetSystem<TimeManager>();
                }

                return timeManager;
            }
        }
        
        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null)
                {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }

                return saveSystem;
            }
        }

        #endregion

        #region IActable Implementation

        public ActionInfo ActionInfo => null;

        public void Act()
        {
        }


        private void OnGUI()
        {
            // Debug overlay, drawn only while the debug menu is open. It calls GroundCheck, which
            // can also switch the tracked liftable.
            if(MainSystem.Instance.IsDebugMenuClosed) return;
            var cam = Camera.main;
            if (!cam) return;

            var position = cam.WorldToScreenPoint(transform.position);
            // Screen y is flipped because GUI coordinates start at the top, and the box sits 50
            // pixels right of the body.
            GUILayout.BeginArea(new Rect(position.x + 50, Screen.height - position.y, 150, 100), GUI.skin.box);
            GUILayout.Label($"grounded: {GroundCheck()}");
            GUILayout.Label($"isJumpFunbaring: {isJumpFunbaring}");
            GUILayout.Label($"isJumpCanceling: {isJumpCanceling}");
            GUILayout.Label($"jumpCount: {jumpCount}");
            GUILayout.EndArea();
        }

        #endregion
    }
}
