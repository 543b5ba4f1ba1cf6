/*
 * Runs a boss enemy as a state machine that, once its circuit activates, rises into place, repeats
 * rounds of drop attacks and laser volleys, and falls into a vulnerable "down" state after all
 * four orbiting child units are destroyed. The State setter calls each state's Start method,
 * Update calls the matching Update method each frame, and the per-frame methods build up one force
 * vector that FixedUpdate applies to the rigidbody. Timers from UniRx drive enemy spawning, laser
 * firing, the down timeout and the death sequence. Damage comes only from destroying the main core
 * spawned in the down state, and the boss can also be possessed by a soul, which pauses the state
 * machine and lets input move it.
 */
using System;
using Seldemex.Utilities;
using JalneNix.Interaction;
using JalneNix.Circuit;
using JalneNix.Operation;
using Cysharp.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace JalneNix.Entities
{
    public class EntityAmorphousTheta : CircuitActivatable, IInitializable, IDamageable, IPossessable
    {
        /// <summary>
        /// Phases of the boss; None is the value before activation and has no Start or Update
        /// behaviour.
        /// </summary>
        private enum ThetaState
        {
            None,
            Preparing,
            DropAttack,
            Laser,
            Down
        }

        /// <summary>
        /// Default-constructed enum, so this starts at None until OnActivated moves it to
        /// Preparing.
        /// </summary>
        private ThetaState _State = new ThetaState();

        /// <summary>
        /// Every assignment, even of the current value, reruns that state's Start method, so
        /// callers must assign only when a phase should restart.
        /// </summary>
        private ThetaState State
        {
            get
            {
                return this._State;
            }
            set
            {
                this._State = value;

                switch (this.State)
                {
                    case ThetaState.Preparing:
                        this.StartPreparing();
                        break;
                    // DropAttack and Laser first respawn lost child units if the last one died
                    // more than 30 seconds ago, then start the phase.
                    case ThetaState.DropAttack:
                        this.UpdateChildUnitManagement();
                        this.StartDropAttack();
                        break;
                    case ThetaState.Laser:
                        this.UpdateChildUnitManagement();
                        this.StartLaser();
                        break;
                    case ThetaState.Down:
                        this.StartDown();
                        break;
                }
            }
        }

        private Vector2 position => transform.position;

        private PlayerSystem playerSystem = null;
        /// <summary>
        /// Looks up the PlayerSystem once on first access and caches it for later calls.
        /// </summary>
        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (this.playerSystem == null) this.playerSystem = SubsystemManager.GetSystem<PlayerSystem>();

                return this.playerSystem;
            }
        }

        public Vector2 Position => transform.position;

        /// <summary>
        /// Exposes the default possessable action only while the boss is Down and returns null in
        /// every other state.
        /// </summary>
        public JalneNix.Operation.ActionInfo ActionInfo
        {
            get
            {
                if (State != ThetaState.Down) return null;
                return PlayerSystem.PossessableDefaultAction;
            }
        }
        
        /// <summary>
        /// Starting point of the fight: circuit activation moves the boss from None into Preparing.
        /// </summary>
        protected override void OnActivated()
        {
            Debug.Log("ACTIVATED");
            base.OnActivated();
            this.State = ThetaState.Preparing;
        }

        /// <summary>
        /// Centre of the arena rectangle, fixed in Initialize from the spawn position plus
        /// BoundingOffset; all movement limits are measured from it.
        /// </summary>
        private Vector2 BoundingOrigin;
        [SerializeField] private Vector2 BoundingSize;
        [SerializeField] private Vector2 BoundingOffset;
        [SerializeField] private float SelfRadius;

        [SerializeField] private Rigidbody2D _Rigidbody2D;

        [SerializeField] private float PlayerMovementForce;

        [SerializeField] private SpriteRenderer TargetRenderer;
        private Material TargetMaterial;
        [SerializeField] private string MaterialEmissionIntensityPropertyName;
        [SerializeField] private string MaterialFillPropertyName;

        [SerializeField] private GameObject BlowSEPrefab;
        
        [SerializeField] private Transform MainCoreParent;
        [SerializeField] private GameObject MainCorePrefab;

        [SerializeField] private GameObject[] StaticLasers;

        private ISoul currentSoul;

        public ISoul CurrentSoul => this.currentSoul;
        public IPossessableInfo PossessableInfo => null;

        /// <summary>
        /// Accepts a soul only when no soul is present, then notifies it of possession and then of
        /// authority, in that order.
        /// </summary>
        public bool Possess(ISoul soul)
        {
            if (this.CurrentSoul is null)
            {
                this.currentSoul = soul;
                soul.OnPossessed(this);
                soul.OnAuthorityAcquired(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the current soul can leave; authority is withdrawn before the kick notification,
        /// mirroring Possess.
        /// </summary>
        public bool Leave(ISoul soul)
        {
            if (this.CurrentSoul == soul)
            {
                this.currentSoul = null;
                soul.OnAuthorityLost(this);
                soul.OnKicked(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Input from any soul other than the current one is ignored.
        /// </summary>
        public void OperatePossessable(ISoul soul, OperationInput operation)
        {
            if (this.CurrentSoul == soul)
            {
                this.Operate(operation);
            }
        }

        public float Highlight { get; set; }
        /// <summary>
        /// Replaces the pending force with stick input scaled by PlayerMovementForce; Update skips
        /// clearing it while a soul is present, so FixedUpdate applies this value until the next
        /// input.
        /// </summary>
        public void Operate(OperationInput _operation)
        {
            this.Rigidbody2DUpdateForce = Vector2.zero;

            this.Rigidbody2DUpdateForce += new Vector2(_operation.HorizontalAxis, _operation.VerticalAxis) * this.PlayerMovementForce;
        }

        /// <summary>
        /// Asks the current player subject to begin possessing this boss.
        /// </summary>
        public void Act()
        {
            this.PlayerSystem.CurrentPlayerSubject.RequestStartPossession(this);
        }

        public EffectStateMask Effects { get; private set; }

        /// <summary>
        /// Starts at 100 and is lowered only by AttackSelf; with 40 per core hit, three hits bring
        /// it from 100 to 60, 20 and then -20.
        /// </summary>
        public float HP { get; private set; } = 100f;
        
        [SerializeField] private GameObject[] EnemiesToSpawnFromAgo;
        [SerializeField] private float EnemySpawnInterval = 5f;
        [SerializeField] private int EnemySpawnMaxCount = 5;
        [SerializeField] private Transform Ago;
        [SerializeField] private float AgoMax;

        /// <summary>
        /// Number of spawned enemies still alive; each spawn raises it and each spawned enemy's
        /// destruction lowers it.
        /// </summary>
        private int SpawnedEnemyCount = 0;

        /// <summary>
        /// Moves the Ago transform along local y, from 0 at t = 0 up to AgoMax at t = 1.
        /// </summary>
        private void SetAgo(float t)
        {
            Ago.localPosition = new Vector2(0f, AgoMax) * t;
        }

        /// <summary>
        /// Opens the Ago over 0.4 seconds, spawns one enemy at it, waits 0.3 seconds and closes it
        /// over 0.4 seconds; does nothing outside DropAttack or once the live count reaches
        /// EnemySpawnMaxCount.
        /// </summary>
        private void OpenAgo()
        {
            if (State != ThetaState.DropAttack) return;
            if (EnemiesToSpawnFromAgo == null || EnemiesToSpawnFromAgo.Length == 0 ||
                SpawnedEnemyCount >= EnemySpawnMaxCount)
            {
                return;
            }

            float t = Time.time;
            this.UpdateAsObservable()
                .TakeUntil(Observable.Timer(TimeSpan.FromSeconds(0.4f), Scheduler.MainThread)).Subscribe(_ =>
                {
                    // Linear opening progress; for example 0.2 seconds in gives SetAgo(0.5).
                    SetAgo((Time.time - t) / 0.4f);
                }, () =>
                {
                    // Snaps fully open, since the last frame before the timer ended may have
                    // stopped short of 1.
                    SetAgo(1f);
                    // The limits are checked again because enemies may have spawned or died during
                    // the 0.4 second opening.
                    if (EnemiesToSpawnFromAgo != null && EnemiesToSpawnFromAgo.Length != 0 &&
                        SpawnedEnemyCount < EnemySpawnMaxCount)
                    {
                        // Prefabs are chosen in turn by the live count, so with 3 prefabs and 2
                        // live enemies the third prefab is used.
                        var enemy = Instantiate(EnemiesToSpawnFromAgo[this.SpawnedEnemyCount % this.EnemiesToSpawnFromAgo.Length],
                            this.Ago.position, Quaternion.identity);
                        enemy.OnDestroyAsObservable().Subscribe(_ => { this.SpawnedEnemyCount--; });
                        this.SpawnedEnemyCount++;
                    }
                    Observable.Timer(TimeSpan.FromSeconds(0.3f), Scheduler.MainThread).Subscribe(_ =>
                    {
                        t = Time.time;
                        this.UpdateAsObservable()
                            .TakeUntil(Observable.Timer(TimeSpan.FromSeconds(0.4f), Scheduler.MainThread)).Subscribe(__ =>
                            {
                                // Reverse of the opening: progress runs from 1 at the start down
                                // to 0 after 0.4 seconds.
                                SetAgo((Time.time - t) / -0.4f + 1);
                            }, () =>
                            {
                                SetAgo(0f);
                            });
                    });
                });
        }

        /// <summary>
        /// Outside attacks are ignored and always reported as not taking effect; health drops only
        /// through AttackSelf.
        /// </summary>
        public bool Attack(Attack attack)
        {
            return false;
        }

        private void AttackSelf(float amount)
        {
            HP -= amount;

            HPCheck();
        }

        /// <summary>
        /// On death, asks the TimeManager to stop the in-game sequence for 1 second and, after a
        /// one-second delay measured in unscaled time, plays sparks, drops items, switches off the
        /// static lasers and destroys the boss.
        /// </summary>
        private void HPCheck()
        {
            if (HP <= 0)
            {
                SubsystemManager.GetSystem<TimeManager>().RequestStopInGameSequence(1f);

                Observable.Timer(TimeSpan.FromSeconds(1d), Scheduler.MainThreadIgnoreTimeScale).Subscribe(_ =>
                {
                    SpawnSpark();
                    SpawnItems(transform.position);
                    
                    foreach (var staticLaser in StaticLasers)
                    {
                        staticLaser.SetActive(false);
                    }

                    Destroy(this.gameObject);
                });
                
                // Until the object is destroyed, flashes the fill property using unscaled time: it
                // is 1 during the second half of every 0.05 second period and 0 during the first
                // half.
                Observable.EveryUpdate().Subscribe(_ =>
                {
                    if (Time.unscaledTime % 0.05f > 0.025f)
                    {
                        TargetMaterial.SetFloat(MaterialFillPropertyName, 1);
                    }
                    else
                    {
                        TargetMaterial.SetFloat(MaterialFillPropertyName, 0);
                    }
                }).AddTo(this.gameObject);
            }
        }

        private bool IsInitialized = false;
        /// <summary>
        /// Runs only once. It fixes the arena centre, clears BoundingOffset so the gizmo then
        /// centres on the current position, caches the rigidbody and a per-renderer material, and
        /// starts the spawn timer.
        /// </summary>
        public async UniTask Initialize()
        {
            if (this.IsInitialized) return;

            this.BoundingOrigin = (Vector2) this.transform.position + this.BoundingOffset;
            this.BoundingOffset = Vector2.zero;
            this._Rigidbody2D = this.GetComponent<Rigidbody2D>();
            this.TargetMaterial = this.TargetRenderer.material;
            IsInitialized = true;
            
            // Every EnemySpawnInterval seconds OpenAgo is tried; it acts only during DropAttack,
            // and the subscription ends when this object is destroyed.
            Observable.Interval(TimeSpan.FromSeconds(this.EnemySpawnInterval), Scheduler.MainThread).Subscribe(_ =>
            {
                this.OpenAgo();
            }).AddTo(this.gameObject);
        }

        private Vector2 Rigidbody2DUpdateForce = Vector2.zero;

        /// <summary>
        /// The AI does nothing until initialized and pauses completely while possessed.
        /// </summary>
        private void Update()
        {
            if (!this.IsInitialized) return;
            if (this.CurrentSoul != null) return;

            // Cleared every frame so each state's Update adds this frame's force to zero;
            // FixedUpdate applies whatever total was built up.
            this.Rigidbody2DUpdateForce = Vector2.zero;
            switch (this.State)
            {
                case ThetaState.Preparing:
                    this.UpdatePreparing();
                    break;
                case ThetaState.DropAttack:
                    this.UpdateDropAttack();
                    break;
                case ThetaState.Laser:
                    this.UpdateLaser();
                    break;
                case ThetaState.Down:
                    this.UpdateDown();
                    break;
            }
        }

        private float PreparingStartTime;
        private float PreparingPreparedTime;
        private bool PreparingPrepared;
        private int PreparingBlinkCounter;
        /// <summary>
        /// Puts the boss at the bottom of the arena, its lowest point with SelfRadius still inside,
        /// and resets the rise timer, the blink counter and the emission.
        /// </summary>
        private void StartPreparing()
        {
            transform.position = this.BoundingOrigin - new Vector2(0f, this.BoundingSize.y * 0.5f - SelfRadius);
            this.PreparingStartTime = Time.time;
            this.PreparingPrepared = false;

            this.TargetMaterial.SetFloat(this.MaterialEmissionIntensityPropertyName, 0f);
            this.PreparingBlinkCounter = 0;
        }

        /// <summary>
        /// Phase one raises the boss from the bottom to the arena centre over 5 seconds with slight
        /// jitter. Phase two then waits 5 more seconds, blinking the emission every frame from 2 to
        /// 4 seconds and holding it fully lit from 4 to 5 seconds.
        /// </summary>
        private void UpdatePreparing()
        {
            if (!this.PreparingPrepared)
            {
                // t falls from 1 to 0 over 5 seconds; with BoundingSize.y = 10 and SelfRadius = 1
                // the boss starts 4 units below the centre and is 2 units below it after 2.5
                // seconds.
                float t = (Time.time - this.PreparingStartTime) / 5f;
                t = Mathf.Clamp(t, 0f, 1f);
                t = t * -1f + 1f;

                Vector2 pos = this.BoundingOrigin - new Vector2(0f, this.BoundingSize.y * 0.5f - SelfRadius) * t;

                // Velocity is cleared so that gravity and earlier forces do not fight the scripted
                // MovePosition.
                this._Rigidbody2D.velocity = Vector2.zero;
                this.SetPosition(pos + new Vector2(UnityEngine.Random.Range(-0.05f, 0.05f), UnityEngine.Random.Range(-0.05f, 0.05f)));
                if(t <= 0)
                {
                    this.PreparingPreparedTime = Time.time;
                    this.PreparingPrepared = true;
                }
            }
            else
            {
                float time = Time.time - this.PreparingPreparedTime;

                if(time >= 5)
                {
                    // Child units are created before the first DropAttack because the laser phase
                    // and the path to Down both depend on them.
                    SpawnChildren();

                    this.State = ThetaState.DropAttack;
                }
                else if(time >= 4)
                {
                    this.TargetMaterial.SetFloat(this.MaterialEmissionIntensityPropertyName, 1f);
                }
                else if(time >= 2)
                {
                    // Flips between 0 and 1 on every frame, so the blink rate follows the frame
                    // rate.
                    this.TargetMaterial.SetFloat(this.MaterialEmissionIntensityPropertyName, (PreparingBlinkCounter % 2 == 0 ? 0 : 1));
                    PreparingBlinkCounter++;
                }
            }
        }


        [SerializeField] private UnityEngine.VFX.VisualEffect DropAttackEffect = null;
        [SerializeField] private string DropAttackEffectRatePropertyName = "";

        /// <summary>
        /// DropAttackVerticalRange is the full peak-to-peak height of the hover bob around the
        /// arena centre, and DropAttackVerticalSpeed is its angular rate.
        /// </summary>
        [SerializeField] private float DropAttackVerticalRange = 2f;
        [SerializeField] private float DropAttackVerticalSpeed = 1f;
        [SerializeField] private float DropAttackHorizontalSpeed = 1f;
        /// <summary>
        /// Seconds that must pass after a drop ends, or after DropAttack starts, before the next
        /// target lock.
        /// </summary>
        [SerializeField] private float DropAttackMinimumInterval = 3f;
        private float DropAttackAttackedTime;

        /// <summary>
        /// Downward force added while locked over the target, and also used, scaled by 0.4, while
        /// Down.
        /// </summary>
        [SerializeField] private float DropAttackForce = 1f;

        private Vector2 DropAttackLockedPosition;
        private bool DropAttackTargetLocked;
        private float DropAttackTargetLockedTime;

        [SerializeField] private int DropAttackPerState = 3;
        private int DropAttackCount;

        /// <summary>
        /// A frame-to-frame change in vertical velocity larger than this counts as landing.
        /// </summary>
        [SerializeField] private float DropAttackDropThreshold = 0.3f;
        private float DropAttackTempVelocityY = 0;
        private bool DropAttackDropping = false;
        [SerializeField] private float DropAttackCameraShakeGain = 3;

        private Transform DropAttackPlayerTransform = null;

        private Collider2D[] DropAttackPlayerOverlapResults = new Collider2D[10];

        /// <summary>
        /// Takes the transform of the player's default body, if there is one, as the target, and
        /// resets the timers, the lock, the drop count and the effect.
        /// </summary>
        private void StartDropAttack()
        { 
            if (this.PlayerSystem?.CurrentPlayerSubject?.DefaultBody != null)
                this.DropAttackPlayerTransform = (this.PlayerSystem.CurrentPlayerSubject.DefaultBody as MonoBehaviour).transform;

            this.DropAttackAttackedTime = Time.time;
            this.DropAttackTargetLocked = false;
            this.DropAttackCount = 0;

            this.DropAttackEffect.SetFloat(this.DropAttackEffectRatePropertyName, 0f);

            this.DropAttackDropping = false;
        }

        /// <summary>
        /// Bobs the boss on a sine wave around the arena centre height by setting its y directly,
        /// except while locked so that drop forces can move it, and pushes it toward x with a
        /// constant force of DropAttackHorizontalSpeed.
        /// </summary>
        private void HorizontalTrace(float x)
        {
            float y = Mathf.Sin(Time.time * this.DropAttackVerticalSpeed) * this.DropAttackVerticalRange * 0.5f;

            float next = Seldemex.Utilities.Math.ScaledLerp(this.transform.position.y, this.BoundingOrigin.y + y, 0.1f);

            float lv = _Rigidbody2D.velocity.x;

            if (!DropAttackTargetLocked) this.transform.position = new Vector2(this.transform.position.x, next);
            _Rigidbody2D.velocity = new Vector2(lv, _Rigidbody2D.velocity.y);
            // Only the sign of the distance matters, so the push has the same strength whether the
            // target is 0.1 or 10 units away.
            this.Rigidbody2DUpdateForce += new Vector2((x - this.transform.position.x > 0 ? 1 : -1) * this.DropAttackHorizontalSpeed,
                0f);
        }

        /// <summary>
        /// Follows the player horizontally, locks onto their position once close enough, then after
        /// 1 second drives downward until 3.5 seconds after the lock, and after DropAttackPerState
        /// drops it switches to Laser.
        /// </summary>
        private void UpdateDropAttack()
        {
            float posX = this.BoundingOrigin.x;

            if (this.DropAttackPlayerTransform)
            {
                if (!this.DropAttackTargetLocked)
                {
                    posX = this.DropAttackPlayerTransform.position.x;
                }
                else
                {
                    posX = this.DropAttackLockedPosition.x;
                }
            }

            // Keeps the target x within the arena inset by SelfRadius + 1; with centre 0, width 20
            // and radius 2 the range is -7 to 7.
            posX = Mathf.Clamp(posX, this.BoundingOrigin.x - this.BoundingSize.x * 0.5f + SelfRadius + 1f, this.BoundingOrigin.x + this.BoundingSize.x * 0.5f - SelfRadius - 1f);

            this.HorizontalTrace(posX);

            // Locking needs a player, no current lock and the minimum interval since the last
            // drop; while unlocked and waiting out the interval, nothing else happens.
            if (DropAttackPlayerTransform && !DropAttackTargetLocked && Time.time - DropAttackAttackedTime >= DropAttackMinimumInterval)
            {
                if (Mathf.Abs(posX - this.transform.position.x) <= 2f)
                {
                    this.DropAttackTargetLocked = true;
                    // The player's position is stored at lock time, so a player who moves away
                    // afterwards no longer changes where the boss drops.
                    DropAttackLockedPosition = DropAttackPlayerTransform.position;
                    DropAttackTargetLockedTime = Time.time;
                    this._Rigidbody2D.velocity = new Vector2(0, 0);
                    DropAttackTempVelocityY = 0;
                    DropAttackEffect.SetFloat(DropAttackEffectRatePropertyName, 1f);
                }
            }
            else if (DropAttackTargetLocked)
            {
                // 3.5 seconds after the lock the drop ends whether or not it hit anything, and the
                // interval timer restarts.
                if (Time.time - DropAttackTargetLockedTime >= 3.5f)
                {
                    DropAttackDropping = false;
                    DropAttackTargetLocked = false;
                    DropAttackAttackedTime = Time.time;
                    DropAttackCount++;
                    DropAttackEffect.SetFloat(DropAttackEffectRatePropertyName, 0f);
                    
                    if (DropAttackCount >= DropAttackPerState)
                    {
                        State = ThetaState.Laser;
                    }
                }
                else if(Time.time - DropAttackTargetLockedTime >= 1.0f && Mathf.Abs(posX - DropAttackLockedPosition.x) <= 0.5f)
                {
                    // Contact damage is armed only while falling faster than 7 units per second.
                    if (_Rigidbody2D.velocity.y <= -7f)
                    {
                        DropAttackDropping = true;
                    }
                    else
                    {
                        DropAttackDropping = false;
                    }

                    this.Rigidbody2DUpdateForce += new Vector2(0f, -this.DropAttackForce);

                    

                    // A sudden change in vertical velocity compared with the last frame is treated
                    // as hitting the ground: shake the camera, stop the effect, disarm damage and
                    // spark at the boss's lower edge.
                    if (Mathf.Abs(_Rigidbody2D.velocity.y - DropAttackTempVelocityY) > DropAttackDropThreshold)
                    {
                        InteractionEffectSpawner.Instance.ShakeCamera(DropAttackCameraShakeGain);
                        DropAttackEffect.SetFloat(DropAttackEffectRatePropertyName, 0f);
                        DropAttackDropping = false;
                        InteractionEffectSpawner.Instance.SpawnSpark(position + new Vector2(0, -SelfRadius));
                    }
                }

                // Stored each locked frame so that the next frame can detect the velocity jump at
                // impact.
                DropAttackTempVelocityY = _Rigidbody2D.velocity.y;
            }
        }



        private const int ChildUnitCount = 4;
        private AmorphousBetaChildUnit[] LaserChildren;
        [SerializeField] private GameObject LaserChildPrefab;
        [SerializeField] private Vector2 LaserDefaultPosition;
        [SerializeField] private Transform LaserParent;
        [SerializeField] private UnityEngine.VFX.VisualEffect[] LaserDestroySpark;
        [SerializeField] private string LaserDestroySparkRatePropertyName;

        /// <summary>
        /// Creates a child unit for every empty slot out of four, placed by turning
        /// LaserDefaultPosition in 90 degree steps; with (3, 0) the slots sit at (3, 0), (0, 3),
        /// (-3, 0) and (0, -3) under LaserParent.
        /// </summary>
        private void SpawnChildren()
        {
            if (LaserChildren == null) LaserChildren = new AmorphousBetaChildUnit[ChildUnitCount];

            for (int i = 0; i < ChildUnitCount; i++)
            {
                if (LaserChildren[i] == null || !LaserChildren[i].gameObject)
                {
                    var rot = Quaternion.Euler(0, 0, 90 * i);
                    var localPos = ((Vector2)(rot * LaserDefaultPosition));
                    var go = Instantiate(LaserChildPrefab, LaserParent);
                    go.transform.localPosition = localPos;
                    go.transform.localRotation = rot;
                    LaserChildren[i] = go.GetComponent<AmorphousBetaChildUnit>();
                    
                    if (LaserDestroySpark.Length > i && LaserDestroySpark[i] != null)
                        LaserDestroySpark[i].SetFloat(LaserDestroySparkRatePropertyName, 0);
                    
                    // MaxValue makes Time.time minus it negative, so the 30 second respawn check
                    // cannot pass until another unit is destroyed.
                    ChildUnitLatestDestroyedTime = Single.MaxValue;
                    // The loop index is copied so each destroy callback clears its own slot and
                    // not the final value of i.
                    int index = i;
                    go.OnDestroyAsObservable().Subscribe(_ =>
                    {
                        // Skips the reaction when the unit is destroyed because its scene is
                        // unloading.
                        if (!go.scene.isLoaded) return;
                        ChildUnitLatestDestroyedTime = Time.time;

                        Instantiate(BlowSEPrefab, go.transform.position, Quaternion.identity);
                        
                        if (LaserDestroySpark.Length > index && LaserDestroySpark[index] != null)
                            LaserDestroySpark[index].SetFloat(LaserDestroySparkRatePropertyName, 1);
                        
                        // When the last of the four slots is emptied, the boss becomes vulnerable
                        // by entering Down.
                        LaserChildren[index] = null;
                        var allDead = true;
                        for(int j = 0; j < ChildUnitCount; j++)
                        {
                            if(LaserChildren[j] != null)
                            {
                                allDead = false;
                                break;
                            }
                        }

                        if (allDead)
                        {
                            State = ThetaState.Down;
                        }
                    });
                }
            }
        }

        [SerializeField] private float LaserTraceSpeed = 1f;
        [SerializeField] private float LaserPointInterval = 1f;
        [SerializeField] private int LaserPointPerState = 9;
        private IDisposable LaserPointTimer;
        private int LaserCurentUnit;
        
        /// <summary>
        /// Every LaserPointInterval seconds one child unit fires in turn, slot 0 to 3 repeating.
        /// After LaserPointPerState shots the timer is stopped, the state returns to DropAttack,
        /// and four more shots fire on that same tick, so with the default 9 units 1, 2, 3 and 0
        /// fire together as a finale.
        /// </summary>
        private void StartLaser()
        {
            this.StopLaser();
            this.LaserCurentUnit = 0;
            
            LaserPointTimer = Observable.Interval(TimeSpan.FromSeconds(LaserPointInterval), Scheduler.MainThread)
                .Subscribe(_ =>
                {
                    var loop = 1;
                    
                    if (LaserCurentUnit == LaserPointPerState)
                    {
                        loop = 4;
                        this.StopLaser();
                        
                        this.State = ThetaState.DropAttack;
                    }

                    for (int i = 0; i < loop; i++)
                    {
                        // Slots whose unit has been destroyed are skipped, but the turn still
                        // moves on to the next slot.
                        if(LaserChildren[LaserCurentUnit % LaserChildren.Length] != null)
                        {
                            LaserChildren[LaserCurentUnit % LaserChildren.Length].PointLaser();
                        }
                        LaserCurentUnit++;
                    }
                });
        }

        private void StopLaser()
        {
            if (this.LaserPointTimer != null)
            {
                this.LaserPointTimer.Dispose();
            }
        }

        /// <summary>
        /// Sweeps the boss sideways on a sine wave that stays 4 units short of the arena edges,
        /// clamped to the same limits as DropAttack, with the same hover bob.
        /// </summary>
        private void UpdateLaser()
        {
            float posX = this.BoundingOrigin.x + Mathf.Sin(Time.time * this.LaserTraceSpeed) * (this.BoundingSize.x * 0.5f - SelfRadius - 4f);

            posX = Mathf.Clamp(posX, this.BoundingOrigin.x - this.BoundingSize.x * 0.5f + SelfRadius + 1f, this.BoundingOrigin.x + this.BoundingSize.x * 0.5f - SelfRadius - 1f);
            
            this.HorizontalTrace(posX);
        }

        private float ChildUnitLatestDestroyedTime = Single.MaxValue;
        /// <summary>
        /// Respawns missing child units only if more than 30 seconds have passed since the most
        /// recent one was destroyed.
        /// </summary>
        private void UpdateChildUnitManagement()
        {
            if (Time.time - this.ChildUnitLatestDestroyedTime > 30)
            {
                SpawnChildren();
            }
        }


        private bool DownAttackedInTime;

        /// <summary>
        /// Stops the drop and laser attacks and spawns the main core. Destroying the core deals 40
        /// damage and ends the down state early; otherwise a 12 second timer ends it without
        /// damage.
        /// </summary>
        private void StartDown()
        {
            this.DropAttackEffect.SetFloat(this.DropAttackEffectRatePropertyName, 0);
            this.StopLaser();
            
            // Stays true until the timeout, and tells the core's destroy callback whether the
            // destruction counts as a player hit.
            this.DownAttackedInTime = true;
            var mainCore = Instantiate(this.MainCorePrefab, this.MainCoreParent);
            this.MainCoreParent.transform.localPosition = Vector2.zero;
            mainCore.OnDestroyAsObservable().Subscribe(_ =>
            {
                if (this.DownAttackedInTime)
                {
                    this.AttackSelf(40);
                    this.EndDown();
                }
            });

            SpawnSpark();
            
            if (this.DownAutoEndTimer != null)
            {
                this.DownAutoEndTimer.Dispose();
            }

            // Clearing the flag first means destroying the core here does not count as a hit; any
            // older timer is disposed first so only one timeout can be pending.
            DownAutoEndTimer = Observable.Timer(TimeSpan.FromSeconds(12), Scheduler.MainThread).Subscribe(_ =>
            {
                this.DownAttackedInTime = false;

                if(mainCore)
                {
                    Destroy(mainCore);
                }
                this.EndDown();
            });
            
            for (int i = 0; i < ChildUnitCount; i++)
            {
                if (LaserChildren[i] == null || !LaserChildren[i].gameObject)
                {
                    LaserDestroySpark[i].SetFloat(LaserDestroySparkRatePropertyName, 0);
                }
            }
        }

        /// <summary>
        /// Returns to DropAttack with fresh child units, unless the boss already left Down or has
        /// no HP left, in which case HPCheck's death sequence takes over.
        /// </summary>
        private void EndDown()
        {
            if (this.State != ThetaState.Down) return;
            if (HP <= 0f) return;
            if (DownAutoEndTimer != null)
            {
                DownAutoEndTimer.Dispose();
            }

            if (this.DownAttackedInTime)
            {
                SpawnSpark();
            }
            
            SpawnChildren();
            this.State = ThetaState.DropAttack;
        }

        private float DownEyeEmission = 0f;
        private IDisposable DownAutoEndTimer = null;
        /// <summary>
        /// While down, sinks under a reduced downward force and eases the eye emission toward zero
        /// with a flicker of plus or minus 0.2, clamped to the 0 to 1 range.
        /// </summary>
        private void UpdateDown()
        {
            Rigidbody2DUpdateForce += new Vector2(0, -DropAttackForce * 0.4f);
            this.DownEyeEmission = Seldemex.Utilities.Math.ScaledLerp(this.DownEyeEmission, 0f, 0.02f);
            this.TargetMaterial.SetFloat(MaterialEmissionIntensityPropertyName, Mathf.Clamp(this.DownEyeEmission + UnityEngine.Random.Range(-0.2f, 0.2f), 0f, 1f));
        }

        /// <summary>
        /// Applies the force built up by the latest Update or by Operate; it is a continuous force,
        /// so it acts again on every physics step until it is replaced.
        /// </summary>
        void FixedUpdate()
        {
            this._Rigidbody2D.AddForce(this.Rigidbody2DUpdateForce);
        }

        private Vector3 sparkOrigin = Vector3.zero;
        /// <summary>
        /// Bursts a spark and an explosion every 0.1 seconds for 1.1 seconds, about ten bursts, at
        /// random points within SelfRadius, slightly nearer the camera on z.
        /// </summary>
        private void SpawnSpark()
        {
            sparkOrigin = this.transform.position;
            Observable.TakeUntil(Observable.Interval(TimeSpan.FromSeconds(0.1f), Scheduler.MainThread), Observable.Timer(TimeSpan.FromSeconds(1.10f), Scheduler.MainThread)).Subscribe(_ =>
            {
                // Follows the boss while it exists; after it is destroyed, the last stored
                // position is used, which matters because HPCheck destroys the object just after
                // calling this.
                if (this != null && this.gameObject != null && this.transform != null)
                {
                    this.sparkOrigin = this.transform.position;
                }
                InteractionEffectSpawner.Instance.SpawnSpark(this.sparkOrigin + Quaternion.Euler(0f,0f,UnityEngine.Random.Range(0f,360f)) * Vector2.right * UnityEngine.Random.Range(0f,this.SelfRadius) + new Vector3(0f,0f,-1f));

                InteractionEffectSpawner.Instance.SpawnExplosion(this.sparkOrigin + Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) * Vector2.right * UnityEngine.Random.Range(0f, this.SelfRadius) + new Vector3(0f, 0f, -1f));
            });
        }

        /// <summary>
        /// Scatters "Screw" field items at random points within SelfRadius of origin.
        /// </summary>
        private void SpawnItems(Vector2 origin)
        {
            for (int i = 0; i < UnityEngine.Random.Range(5, 10); i++)
            {
                InteractionEffectSpawner.Instance.SpawnFieldItem(origin + (Vector2)(Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) * Vector2.right * UnityEngine.Random.Range(0f, this.SelfRadius)), "Screw");
            }
        }
        
        /// <summary>
        /// Deals contact damage only during DropAttack while the fast-falling flag is set, with
        /// power 1 and tagged as coming from an enemy.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (this.State == ThetaState.DropAttack && this.DropAttackDropping)
            {
                IDamageable damageable = collision.gameObject.GetComponent<IDamageable>();

                if (damageable != null)
                {
                    damageable.Attack(new Attack() {Owner = this.gameObject, OwnerEntityType = EntityType.Enemy, Power = 1});
                }
            }
        }

        /// <summary>
        /// Goes through the rigidbody so that physics moves the boss to the new position and
        /// handles the collisions along the way.
        /// </summary>
        private void SetPosition(Vector2 pos)
        {
            this._Rigidbody2D.MovePosition(pos);
        }

        /// <summary>
        /// Outlines the arena rectangle of BoundingSize centred on the current position plus
        /// BoundingOffset.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawLine(this.BoundingOffset + position + new Vector2(this.BoundingSize.x, this.BoundingSize.y) *  0.5f,  this.BoundingOffset + position + new Vector2(-this.BoundingSize.x, this.BoundingSize.y) *  0.5f);
            Gizmos.DrawLine(this.BoundingOffset + position + new Vector2(-this.BoundingSize.x, this.BoundingSize.y) * 0.5f, this.BoundingOffset + position + new Vector2(-this.BoundingSize.x, -this.BoundingSize.y) * 0.5f);
            Gizmos.DrawLine(this.BoundingOffset + position + new Vector2(-this.BoundingSize.x, -this.BoundingSize.y) * 0.5f, this.BoundingOffset + position + new Vector2(this.BoundingSize.x, -this.BoundingSize.y) * 0.5f);
            Gizmos.DrawLine(this.BoundingOffset + position + new Vector2(this.BoundingSize.x, -this.BoundingSize.y) * 0.5f, this.BoundingOffset + position + new Vector2(this.BoundingSize.x, this.BoundingSize.y) * 0.5f);
        }
    }
}
