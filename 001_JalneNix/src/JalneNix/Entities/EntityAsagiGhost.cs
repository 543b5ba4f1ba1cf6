/*
 * Drives a physics-moved character body that a player soul can possess and steer. Input arrives
 * through OperatePossessable, which forwards only the current soul's input to Operate. Movement
 * then builds this frame's force in UpdateForce, and FixedUpdate applies it once and clears it.
 * GroundCheck, called inside Movement, tracks which liftable platform the feet touch and
 * subscribes to its position stream, so ProcessLiftable can carry the body sideways. FixedUpdate
 * also sums contact impulses and sends a PlayerSubject back to its default body when it is
 * squeezed from both sides.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;

namespace JalneNix.Entities
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class EntityAsagiGhost : MonoBehaviour, Operation.IPossessable, IInitializable
    {
        [SerializeField] private Transform FootPosition;
        [SerializeField] private LayerMask Ground;
        [SerializeField] private float MaxSpeed = 1;
        [SerializeField] private float MaxVerticalSpeed = 1;
        [SerializeField] private float SpeedForce = 1;
        [SerializeField] private float BrakeForce = 1;
        [SerializeField] private float JumpForce = 1;
        /// <summary>
        /// Multiplies horizontal drive and brake force while the foot circle touches nothing; 1
        /// means full control in the air.
        /// </summary>
        [SerializeField, Range(0, 1)] private float MobilityInAir = 0.2f;
        /// <summary>
        /// Multiplied by mass before AddForce, so it acts as an extra downward acceleration
        /// regardless of mass.
        /// </summary>
        [SerializeField] private float AdditiveGravity = 9.8f;
        [SerializeField] private float FootRadius = 1;

        public Vector2 Position => transform.position;

        private Animator _Animator;
        private Rigidbody2D _Rigidbody2D;
        private SpriteRenderer _SpriteRenderer;
        /// <summary>
        /// Written by Movement, applied and reset by FixedUpdate, and cleared in Update whenever no
        /// soul is present, so stale input never pushes an unpossessed body.
        /// </summary>
        private Vector2 UpdateForce = new Vector2(0, 0);

        private ILiftable CurrentLiftable = null; // 現在載っているLiftable
        private System.IDisposable CurentLiftableSubscription;
        /// <summary>
        /// Only its x component matters to ProcessLiftable; it is the last seen platform position
        /// used to compute per-update displacement.
        /// </summary>
        private Vector2 LiftableTempPosition; // 前回のLiftableの位置

        /// <summary>
        /// Number of valid entries in contacts from the last FixedUpdate, also read by
        /// OnDrawGizmos.
        /// </summary>
        private int contactCount;

        /// <summary>
        /// Movement is skipped while time is paused, so no force builds up during a pause.
        /// </summary>
        public void Operate(Operation.OperationInput _operation)
        {
            if (Time.timeScale > 0)
                Movement(_operation);

            Action(_operation);
        }

        private void Action(Operation.OperationInput _operation)
        {

        }

        private void Movement(Operation.OperationInput _operation)
        {

            // Movement rebuilds the force from scratch each call instead of accumulating across
            // calls.
            UpdateForce = new Vector2(0, 0);

            var Grounded = GroundCheck();
            var RateInAir = Grounded ? 1 : MobilityInAir;

            // Upward force is added only below MaxVerticalSpeed, so holding jump cannot keep
            // accelerating the body upward past that speed.
            if (_operation.Jump.Button)
            {
                if (_Rigidbody2D.velocity.y < MaxVerticalSpeed)
                    UpdateForce += new Vector2(0, JumpForce * _Rigidbody2D.mass);

                var _CurrentAnimaor = _Animator.GetCurrentAnimatorStateInfo(0);
                // The trigger fires only once the body is actually rising and the animator is not
                // already in a jump state, which avoids re-triggering every frame.
                if(_Rigidbody2D.velocity.y > 0.1 && 
                    _CurrentAnimaor.IsName("Yokaze-Anim_ToJump") == false &&
                    _CurrentAnimaor.IsName("Yokaze-Anim_JumpUp") == false)
                {
                    _Animator.SetTrigger("Jump");
                }
            }

            var VeloX = _Rigidbody2D.velocity.x;

            // The 0.01 dead zone keeps the facing unchanged when the body is nearly still; the
            // material flag mirrors the sprite's normals along with the scale flip.
            if (VeloX > 0.01f)
            {
                transform.localScale = new Vector3(1, 1, 1);
                _SpriteRenderer.material.SetFloat("_NormalInvert", 1);
            }

            if (VeloX < -0.01f)
            {
                transform.localScale = new Vector3(-1, 1, 1);
                _SpriteRenderer.material.SetFloat("_NormalInvert", -1);
            }

            // Drive shrinks as speed approaches MaxSpeed. With MaxSpeed 1, VeloX 0 gives (1-0)/2 =
            // 0.5, VeloX -1 gives 1, and VeloX 0.9 gives 0.05, which is clamped up to 0.2.
            if (_operation.HorizontalAxis > 0 && VeloX < MaxSpeed)
            {
                var _Operante = MaxSpeed - VeloX;
                _Operante /= MaxSpeed * 2;
                _Operante = Mathf.Clamp(_Operante, 0.2f, 1);

                UpdateForce += new Vector2(SpeedForce * RateInAir * _Operante, 0);

            }
            else if (_operation.HorizontalAxis < 0 && VeloX > -MaxSpeed)
            {
                var _Operante = MaxSpeed + VeloX;
                _Operante /= MaxSpeed * 2;
                _Operante = Mathf.Clamp(_Operante, 0.2f, 1);
                UpdateForce += new Vector2(-SpeedForce * RateInAir * _Operante, 0);
            }
            else if (Mathf.Abs(VeloX) > 0)
            {
                // Reached while the body still moves but the drive branches did not apply. With
                // input held and speed within 0.5 of MaxSpeed or above it, a soft brake scales
                // with the gap. With MaxSpeed 1, VeloX 1.5, BrakeForce 1 on the ground, that is
                // 0.5 × 1 × -1 × 1 × 0.18 = -0.09. Otherwise the plain brake opposes velocity in
                // proportion to it.
                if (_operation.HorizontalAxis != 0 && MaxSpeed - Mathf.Abs(VeloX) < 0.5)
                {
                    var _Direction = VeloX > 0 ? 1 : -1;
                    UpdateForce += new Vector2(Mathf.Abs(MaxSpeed - Mathf.Abs(VeloX)) * _Direction * -BrakeForce * RateInAir * 0.18f, 0);
                }
                else
                {
                    //ブレーキ
                    UpdateForce += new Vector2(VeloX * -BrakeForce * RateInAir, 0);
                }
            }

            _Animator.SetBool("isGrounded", Grounded);
            _Animator.SetFloat("Speed", Mathf.Abs(VeloX / 5));

            // Vertical speed for the animator reads 0 on the ground, and reads 1 whenever jump
            // force was added this frame, so the jump pose starts before velocity changes.
            var _CurrentVeloY = Grounded ? 0.0f : _Rigidbody2D.velocity.y;
            _CurrentVeloY = (UpdateForce.y > 0) ? 1.0f : _CurrentVeloY;

            _Animator.SetFloat("VSpeed", _CurrentVeloY);
        }

        /// <summary>
        /// Returns true if any collider on the Ground layers overlaps the foot circle, liftable or
        /// not. As a side effect it switches the platform subscription. Several new liftables in
        /// range resolve to the last one found.
        /// </summary>
        private bool GroundCheck()
        {
            Collider2D[] _Grounds = Physics2D.OverlapCircleAll(FootPosition.position, FootRadius, Ground);

            bool IsChangedLiftable = false;
            ILiftable CandidateLiftable = null;

            foreach (var _ground in _Grounds)
            {
                ILiftable liftableObject = _ground.gameObject.GetComponent(typeof(ILiftable)) as ILiftable;

                if (liftableObject != null)
                {
                    // A match means the body is still on the same platform, so no resubscription
                    // happens; the flag's name reads the opposite way.
                    if (liftableObject == CurrentLiftable)
                    {
                        //前回から乗り換えていない
                        IsChangedLiftable = true;
                    }
                    else
                    {
                        //新規乗り換え先
                        CandidateLiftable = liftableObject;
                    }

                }
            }

            //Liftableとの乗り換えを見る
            //Liftableでない場合は乗り換え判定を張る必要がない
            if (IsChangedLiftable == false)
            {
                //新規乗り換え先確認
                if (CandidateLiftable != null)
                {
                    // Horizontal velocity is zeroed on boarding a new platform so that only the
                    // platform's displacement and fresh input move the body.
                    _Rigidbody2D.velocity = new Vector2(0, _Rigidbody2D.velocity.y);

                    //存在する場合は前回のLiftableとの接続を解除
                    if (CurentLiftableSubscription != null)
                    {
                        CurentLiftableSubscription.Dispose();
                    }

                    //新規Liftableを適用
                    CurrentLiftable = CandidateLiftable;

                    //購読を開始
                    CurentLiftableSubscription = CurrentLiftable.UpdatePosition.Subscribe(a => ProcessLiftable(a));

                    // Seeds the reference position so the first ProcessLiftable delta is measured
                    // from the platform's position at boarding.
                    LiftableTempPosition = (Vector2)(((CurrentLiftable as MonoBehaviour).transform.position) + new Vector3(0, FootRadius* 0.1f, 0));
                }
                else //乗っていない場合
                {
                    // ProcessLiftable checks this field, so emissions from the old subscription
                    // stop moving the body. Landing again on the same platform counts as new and
                    // resubscribes.
                    CurrentLiftable = null;
                }
            }


            return _Grounds.Length > 0;

        }

        /// <summary>
        /// Caches the required components; Movement and FixedUpdate dereference them, so this must
        /// run before input is delivered.
        /// </summary>
        public UniTask Initialize()
        {
            _Animator = GetComponent<Animator>();
            _Rigidbody2D = GetComponent<Rigidbody2D>();
            _SpriteRenderer = GetComponent<SpriteRenderer>();

            return UniTask.CompletedTask;
        }

        private void Update()
        {
            if (CurrentSoul == null)
            {
                UpdateForce = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Liftableと連係して動作させる
        /// </summary>
        /// <param name="Pos"></param>
        private void ProcessLiftable(Vector3 Pos)
        {
            if (CurrentLiftable != null)
            {
                Vector2 _CurrPos = Pos;
                // Moves the body by the platform's x displacement only; for example, a reference
                // at 3.0 and a new position at 3.2 shift the body by +0.2, and 3.2 becomes the new
                // reference.
                Vector2 _Distance = _CurrPos - LiftableTempPosition;

                transform.position += new Vector3(_Distance.x , 0, 0);
                LiftableTempPosition = _CurrPos;
            }
        }

        /// <summary>
        /// Runs only while possessed, so an empty body gets neither the extra gravity nor queued
        /// force.
        /// </summary>
        private void FixedUpdate()
        {
            if (CurrentSoul != null)
            {
                if (_Rigidbody2D)
                {
                    _Rigidbody2D.AddForce(new Vector2(0, -AdditiveGravity * _Rigidbody2D.mass));
                    _Rigidbody2D.AddForce(UpdateForce);

                    // Clearing after use applies each Movement result in a single physics step.
                    UpdateForce = new Vector2(0, 0);

                    // At most 20 contacts are read, the length of the shared buffer.
                    contactCount = _Rigidbody2D.GetContacts(contacts);

                    float HitWallRight = 0;
                    float HitWallLeft = 0;
                    bool left = false;

                    float HitWallUp = 0;
                    float HitWallDown = 0;
                    bool up = false;

                    for (int i = 0; i < contactCount; i++)
                    {
                        // Contact impulses are summed separately by sign on each axis, so opposing
                        // pushes do not cancel out.
                        Vector2 SeekTemp = contacts[i].normal * contacts[i].normalImpulse;
                        float keyX = SeekTemp.x;
                        float keyY = SeekTemp.y;

                        // The left and up flags are set when the touching body moves along the
                        // impulse's own direction, in either direction, marking the squeeze as
                        // caused by a moving object rather than static walls alone.
                        var _Other = contacts[i].collider.gameObject.GetComponent<Rigidbody2D>();

                        if (keyX > 0)
                        {
                            if(_Other)
                            {
                                if(_Other.velocity.x > 0)
                                {
                                    left = true;
                                }
                            }
                            //左から壁を受けたら
                            HitWallRight += keyX;
                        }

                        if (keyX < 0)
                        {
                            if (_Other)
                            {
                                if (_Other.velocity.x < 0)
                                {
                                    left = true;
                                }
                            }
                            //右から壁を受けたら
                            HitWallLeft -= keyX;
                        }

                        if(keyY > 0)
                        {
                            if (_Other)
                            {
                                if (_Other.velocity.y > 0)
                                {
                                    up = true;
                                }
                            }
                            //下から壁を受けたら
                            HitWallUp += keyY;
                        }

                        if (keyY < 0)
                        {
                            if (_Other)
                            {
                                if (_Other.velocity.y < 0)
                                {
                                    up = true;
                                }
                            }
                            //上から壁を受けたら
                            HitWallDown -= keyY;
                        }
                    }

                    //壁が左右に同時にある
                    if ((left && HitWallRight > 1 && HitWallLeft > 1) 
                        || (up && HitWallUp > 1 && HitWallDown > 1))
                    {
                        // Crushing needs a moving contact plus impulses above 1 on both opposite
                        // sides of one axis; only a PlayerSubject is returned to its default body.
                        if(CurrentSoul is PlayerSubject)
                            (CurrentSoul as PlayerSubject).BackToDefaultBody();
                    }
                }
            }
        }

        /// <summary>
        /// Reused every physics step to avoid allocation and shared with the gizmo drawing.
        /// </summary>
        ContactPoint2D[] contacts = new ContactPoint2D[20];

        private void OnDrawGizmos()
        {
            // Draws each impulse from the last physics step as a ray from its contact point,
            // scaled by impulse strength.
            for (int i = 0; i < contactCount; i++)
            {
                Gizmos.DrawRay(contacts[i].point, contacts[i].normal * contacts[i].normalImpulse);
            }
        }

        #region サウンド

        public void PlayFootSound()
        {

        }

        #endregion

        #region Actable

        public Operation.ActionInfo ActionInfo => null;
        public void Act()
        {

        }

        #endregion

        #region Possessable

        /// <summary>
        /// Only an unowned body accepts a soul, and only a PlayerSubject. CurrentSoul is set before
        /// the callbacks run, so they already see the new owner.
        /// </summary>
        public bool Possess(Operation.ISoul soul)
        {
            if (CurrentSoul == null && soul is PlayerSubject)
            {
                CurrentSoul = soul;
                soul.OnPossessed(this);
                soul.OnAuthorityAcquired(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the current soul may leave. Ownership is cleared before authority is revoked and
        /// the soul is kicked, in the reverse order of possession.
        /// </summary>
        public bool Leave(Operation.ISoul soul)
        {
            if (CurrentSoul != null && soul == CurrentSoul)
            {
                CurrentSoul = null;
                soul.OnAuthorityLost(this);
                soul.OnKicked(this);
                return true;
            }

            return false;
        }

        public Operation.ISoul CurrentSoul { get; private set; }

        public IPossessableInfo PossessableInfo => null;
        /// <summary>
        /// Input from any other soul is silently ignored.
        /// </summary>
        public void OperatePossessable(Operation.ISoul soul, Operation.OperationInput operation)
        {
            if (soul == CurrentSoul)
            {
                Operate(operation);
            }
        }
        #endregion

        #region Highlightable

        public float Highlight { get; set; }

        #endregion
    }
}
