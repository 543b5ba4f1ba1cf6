/*
 * A possessable enemy body whose HP starts at 3 and, within this class, drops only when one of its
 * own sparked balls reaches it through ForceDamage. Whichever soul possesses it steers it through
 * Operate (move, jump, press), while the public async actions (StartupAsync, ShutdownAsync,
 * JumpAsync, PressAsync, LaserAsync, ThrowAsync) can be awaited by other code. ShutdownAsync drops
 * a ball from the ceiling, dims the emission and leaves the body possessable with Act for
 * rebootTime seconds. It then either runs the death path, when HP is at or below 0, or reboots
 * with a blinking alarm and restores the shield. Jump and press keep their preserved tasks so
 * Status can gate new input, and each has a token source that is replaced on every start and
 * cancelled on destroy.
 */
using System;
using System.Threading;
using AK.Wwise;
using Cysharp.Threading.Tasks;
using JalneNix.Effects;
using JalneNix.Interaction;
using JalneNix.Ixrolor;
using JalneNix.Objects;
using JalneNix.Operation;
using JalneNix.Wwise;
using Seldemex.Utilities;
using UnityEngine;
using Event = AK.Wwise.Event;
using Math = Seldemex.Utilities.Math;

namespace JalneNix.Entities
{
    public class AmorphousThetaDash : Entity, ILoggerSubject
    {
        [SerializeField] private float dropAttackCameraShakeGain = 6f;
        [SerializeField] private new Rigidbody2D rigidbody2D;
        [SerializeField] private AmorphousThetaDashHand leftHand;
        [SerializeField] private AmorphousThetaDashHand rightHand;
        [SerializeField] private float horizontalMaxSpeed = 5;
        [SerializeField] private Renderer rendererMain;
        [SerializeField] private float pressForce = 10f;
        [SerializeField] private float pressTimeout = 3f;
        [SerializeField] private float jumpForce = 10f;
        [SerializeField] private float rebootTime = 20f;

        [SerializeField] private GameObject shieldEffects;
        [SerializeField] private LaserBeamer[] beamers;

        [SerializeField] private GameObject ballPrefab;
        [SerializeField] private float stageWidth = 27f;
        [SerializeField] private float ceilingHeight;
        [SerializeField] private ParticleSystem pressSmoke;
        [SerializeField] private ParticleSystem downSmoke;
        [SerializeField] private AudioSource downSound;
        [SerializeField] private IxrolorFieldEvent onDeathEvent;
        /// <summary>
        /// Area that Possess sends the player to when this body is possessed with HP at or below 0;
        /// the possession itself then fails.
        /// </summary>
        [SerializeField] private string onPossessedAfterDeathArea = "URuins_SigmoRoom";

        /// <summary>
        /// Starts true, so the first DisableGravity records the inspector's gravity scale into
        /// defaultGravityScale, and the EnableGravity call in Start returns early.
        /// </summary>
        private bool IsGravityEnabled { get; set; } = true;
        private float defaultGravityScale = 1f;

        [SerializeField] private Transform topUnit;
        [SerializeField] private float topUnitMaxPosition;
        private float topUnitDefaultPosition;

        /// <summary>
        /// Driven from outside or the inspector; Update maps 0 to the top unit's starting height
        /// and 1 to that height plus topUnitMaxPosition, so 0.5 puts it halfway.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float openRate;

        [SerializeField] private Renderer rendererTop;
        [SerializeField] private GameObject liberationGuide;
        private Color defaultIndicatorColor;
        private Vector2 initialPosition;

        [SerializeField] private ParticleSystem damageEffect;
        [SerializeField] private ParticleSystem downEffect;

        [SerializeField] private Event evDamaged;
        [SerializeField] private Event evImpact;
        [SerializeField] private Event evJump;
        [SerializeField] private Event evShutDown;
        [SerializeField] private Event evThrow;
        [SerializeField] private Event evAlarm;
        [SerializeField] private Event evRevive;

        [SerializeField] private WwiseBGMSource sourceSmoke;

        protected override EntityType SelfEntityType => EntityType.Enemy;
        protected override float DefaultHP => 3f;

        public override float HP { get; protected set; }

        private CancellationTokenSource cancelShutdownTask;

        /// <summary>
        /// A default UniTask is not Pending, so jump and press input is accepted before either
        /// action has ever run.
        /// </summary>
        private UniTask jumpTask;
        private CancellationTokenSource cancelJumpTask;
        private UniTask pressTask;
        private CancellationTokenSource cancelPressTask;
        private float[] laserAngles;

        public override void Operate(OperationInput operation)
        {
            MoveHorizontal(operation.HorizontalAxis);

            // A new jump is refused while a jump or a press is still running, so a press cannot be
            // interrupted by jumping.
            if (operation.Jump.ButtonDown && jumpTask.Status != UniTaskStatus.Pending && pressTask.Status != UniTaskStatus.Pending) JumpAsync().Forget();
            if (operation.Act1.ButtonDown && pressTask.Status != UniTaskStatus.Pending)
            {
                // Cancelling the jump stops its rise-wait loop, so the press takes over
                // immediately.
                cancelJumpTask?.Cancel();
                PressAsync().Forget();
            }
        }

        public override bool Possess(ISoul soul)
        {
            // A dead body cannot be taken; the player is moved to another area instead and the
            // call reports failure.
            if (HP <= 0)
            {
                MainSystem.Instance.MovePlayerToArea(onPossessedAfterDeathArea, "SP0").Forget();
                return false;
            }

            bool success = base.Possess(soul);
            // Turns gravity back on for the player, in case a press or shutdown left it off.
            if (success && soul is PlayerSubject) EnableGravity();
            return success;
        }

        /// <summary>
        /// Ordinary attacks never register; damage arrives only through ForceDamage.
        /// </summary>
        protected override bool IsHit(Attack attack)
        {
            return false;
        }

        public void ForceDamage(AmorphousThetaDashBall source)
        {
            // The flash routine is started first; it then runs on its own while HP is lowered
            // synchronously below.
            InternalForceDamage(source).Forget();
            // Cancelling ends InternalShutdown's reboot wait early; that wait suppresses
            // cancellation, so shutdown carries on to its HP check instead of throwing.
            cancelShutdownTask?.Cancel();
            HP -= 1f;
        }

        /// <summary>
        /// Alternates the overlay between 0 and 1 on every frame for one second of unscaled time
        /// while the freeze session is open, then clears it. It then plays the hit effect, destroys
        /// the ball and, after another second, ejects any soul that is not the body's own.
        /// </summary>
        private async UniTaskVoid InternalForceDamage(AmorphousThetaDashBall source)
        {
            evDamaged.Post(gameObject);
            using (new TimeManagerFreezeSession("AmorphousThetaDash.ForceDamage"))
            {
                float startTime = Time.unscaledTime;
                int i = 0;
                while (Time.unscaledTime - startTime < 1f)
                {
                    materialControllerMain.Overlay = i % 2;
                    materialControllerTop.Overlay = i % 2;
                    await UniTask.Yield();
                    i++;
                }

                materialControllerMain.Overlay = 0;
                materialControllerTop.Overlay = 0;
            }

            damageEffect.Play();

            source.DestroySelf();

            await UniTask.Delay(TimeSpan.FromSeconds(1d));
            if (!(CurrentSoul is AmorphousThetaDashSoul)) Leave(CurrentSoul);
        }

        /// <summary>
        /// Only x is overwritten, so gravity and jumps keep control of y; for example, an axis of
        /// 0.5 with a max speed of 5 gives 2.5 units per second.
        /// </summary>
        private void MoveHorizontal(float horizontal)
        {
            float xSpeed = horizontal * horizontalMaxSpeed;

            Vector2 velocity = rigidbody2D.velocity;
            velocity.x = xSpeed;
            rigidbody2D.velocity = velocity;
        }

        /// <summary>
        /// Unity calls this in the editor to fill the two references from this object and its
        /// children.
        /// </summary>
        private void Reset()
        {
            rigidbody2D = GetComponent<Rigidbody2D>();
            rendererMain = GetComponentInChildren<Renderer>();
        }

        protected override void Start()
        {
            base.Start();

            initialPosition = transform.position;

            // Must be captured before Update starts placing the top unit relative to it.
            topUnitDefaultPosition = topUnit.localPosition.y;

            EnableGravity();
        }

        protected virtual void Update()
        {
            Vector3 position = topUnit.localPosition;
            position.y = Mathf.Lerp(topUnitDefaultPosition, topUnitDefaultPosition + topUnitMaxPosition, openRate);
            topUnit.localPosition = position;
        }

        private void OnDestroy()
        {
            cancelJumpTask?.Cancel();
            cancelPressTask?.Cancel();
            cancelShutdownTask?.Cancel();
        }

        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            materialControllerMain = new NormalMappedSpriteMaterialController(rendererMain, true);
            materialControllerTop = new NormalMappedSpriteMaterialController(rendererTop, true);

            // The main renderer's starting emission is the bright end of every shutdown fade and
            // reboot blink.
            defaultIndicatorColor = materialControllerMain.EmissionColor;
            SubsystemManager.GetSystem<PlayerSystem>().RegisterPossessableAsHighlightTarget(this);
        }

        /// <summary>
        /// Contact damage depends on who drives the body. An enemy soul with the shield up hits as
        /// an enemy; a player soul hits as a friend only while a press is running. Otherwise, no
        /// damage is dealt.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D other)
        {
            bool shield = shieldEffects.activeSelf;
            IDamageable d = other.gameObject.GetComponent<IDamageable>();

            if (CurrentSoul.SoulType == SoulType.Enemy && shield)
            {
                d?.Attack(new Attack
                {
                    Owner = gameObject,
                    OwnerEntityType = EntityType.Enemy,
                    Power = 1f
                });
            }
            else if (CurrentSoul is PlayerSubject && pressTask.Status == UniTaskStatus.Pending)
            {
                if (d != null)
                    d.Attack(new Attack
                    {
                        Owner = gameObject,
                        OwnerEntityType = EntityType.Friend,
                        Power = 1f
                    });
            }
        }

        /// <summary>
        /// Both toggles are guarded by IsGravityEnabled, so repeated calls cannot overwrite the
        /// stored scale with the zero set by DisableGravity; each toggle also zeroes velocity.
        /// </summary>
        public void EnableGravity()
        {
            if (IsGravityEnabled) return;
            IsGravityEnabled = true;

            rigidbody2D.gravityScale = defaultGravityScale;
            rigidbody2D.velocity = Vector2.zero;
        }

        public void DisableGravity()
        {
            if (!IsGravityEnabled) return;
            IsGravityEnabled = false;

            defaultGravityScale = rigidbody2D.gravityScale;
            rigidbody2D.gravityScale = 0f;
            rigidbody2D.velocity = Vector2.zero;
        }

        public async UniTask ShutdownAsync()
        {
            // Starting a new shutdown cancels the previous one's reboot wait.
            cancelShutdownTask?.Cancel();
            cancelShutdownTask = new CancellationTokenSource();
            await InternalShutdown(cancelShutdownTask.Token);
        }

        private async UniTask InternalShutdown(CancellationToken ct)
        {
            SpawnBall();

            downSmoke.Play();
            pressSmoke.Play();
            sourceSmoke.Play();
            evShutDown.Post(gameObject);
            downSound.PlayOneShot(downSound.clip);
            EnableGravity();

            shieldEffects.SetActive(false);

            // Over one second of scaled time the emission fades linearly to black; t runs from 0
            // to 1.
            float startTime = Time.time;
            while (Time.time - startTime < 1)
            {
                float t = Time.time - startTime;
                materialControllerMain.EmissionColor = Color.Lerp(defaultIndicatorColor, Color.black, t);
                materialControllerTop.EmissionColor = Color.Lerp(defaultIndicatorColor, Color.black, t);
                await UniTask.Yield();
            }

            materialControllerMain.EmissionColor = Color.black;
            materialControllerTop.EmissionColor = Color.black;

            if (liberationGuide) liberationGuide.SetActive(true);
            // The body can be possessed with Act only during the rebootTime window that follows.
            IsPossessableWithActable = true;

            // Ends after rebootTime, or earlier when ForceDamage or a new ShutdownAsync cancels
            // it; either way execution continues to the HP check.
            await UniTask.Delay(TimeSpan.FromSeconds(rebootTime), cancellationToken: ct).SuppressCancellationThrow();

            if (HP <= 0f)
            {
                leftHand.Shutdown();
                rightHand.Shutdown();
                downEffect.Play();
                onDeathEvent?.Act();
                // On death, awaiting callers receive a cancellation instead of completion, and
                // RebootAsync never runs.
                throw new OperationCanceledException();
            }

            await RebootAsync();
        }

        private async UniTask RebootAsync()
        {
            if (liberationGuide) liberationGuide.SetActive(false);
            IsPossessableWithActable = false;

            downSmoke.Stop();
            sourceSmoke.Stop();

            float startTime = Time.time;

            bool underThreshold = true;
            while (Time.time - startTime < 3)
            {
                // The cosine starts at 0 (black) and completes 3.5 cycles in 3 seconds (a period
                // of about 0.857 s). t rises past 0.5 at about 0.21, 1.07, 1.93 and 2.79 s, so the
                // alarm sounds four times.
                float t = Mathf.Cos((Time.time - startTime) / 3 * Mathf.PI * 2 * 3.5f) * -0.5f + 0.5f;

                bool under = t < 0.5f;
                if (underThreshold && !under) evAlarm.Post(gameObject);

                underThreshold = under;

                materialControllerMain.EmissionColor = Color.Lerp(Color.black, defaultIndicatorColor, t);
                materialControllerTop.EmissionColor = Color.Lerp(Color.black, defaultIndicatorColor, t);
                
                await UniTask.Yield();
            }

            evRevive.Post(gameObject);
            shieldEffects.SetActive(true);
            materialControllerMain.EmissionColor = defaultIndicatorColor;
            materialControllerTop.EmissionColor = defaultIndicatorColor;

            // After rebooting, a possessing player is ejected; the body's own soul stays.
            if (!(CurrentSoul is AmorphousThetaDashSoul)) Leave(CurrentSoul);
        }

        /// <summary>
        /// The jump is awaited to its peak before the press starts, and the shield turns on only
        /// after the press finishes.
        /// </summary>
        public async UniTask StartupAsync()
        {
            await JumpAsync();
            await PressAsync();

            evRevive.Post(gameObject);

            shieldEffects.SetActive(true);
        }

        private void SpawnBall()
        {
            float center = transform.position.x;

            float ballOffset = 5f;
            float spawnWidth = 10f;

            // pos is drawn from [0, 5); values above 2.5 are shifted up by 5. The result lies in
            // [0, 2.5] or (7.5, 10), and after centring it is never within 2.5 units of the body's
            // x.
            float pos = UnityEngine.Random.Range(0, spawnWidth - ballOffset);
            if (pos > (spawnWidth - ballOffset) * 0.5f)
            {
                pos += ballOffset;
            }

            pos += center - spawnWidth * 0.5f;

            GameObject ball = Instantiate(ballPrefab, new Vector3(pos, ceilingHeight), Quaternion.identity);
            AmorphousThetaDashBall script = ball.GetComponent<AmorphousThetaDashBall>();
            // A ceiling ball lives as long as the reboot window and sparks only when attacked, not
            // on touching the ground.
            script.Init(this, rebootTime);
        }

        public UniTask JumpAsync()
        {
            cancelJumpTask?.Cancel();
            cancelJumpTask = new CancellationTokenSource();
            // Preserve lets the task be both awaited by the caller and checked for Status by
            // Operate.
            jumpTask = InternalJumpAsync(cancelJumpTask.Token).Preserve();
            return jumpTask;
        }

        private async UniTask InternalJumpAsync(CancellationToken ct)
        {
            evJump.Post(gameObject);
            rigidbody2D.AddForce(Vector2.up * jumpForce, ForceMode2D.Impulse);

            // After the impulse, waits physics steps until upward velocity ends, so the task
            // completes at the peak of the jump.
            do
            {
                await UniTask.WaitForFixedUpdate(ct);
            } while (rigidbody2D.velocity.y > 0);
        }

        public async UniTask PressAsync(float delay = 0f, float forceMultiplier = 1f)
        {
            cancelPressTask?.Cancel();
            cancelPressTask = new CancellationTokenSource();
            pressTask = InternalPressAsync(cancelPressTask.Token, delay, forceMultiplier).Preserve();
            await pressTask;
        }

        private async UniTask InternalPressAsync(CancellationToken ct, float delay, float forceMultiplier)
        {
            // Aligns the timing below to physics steps before gravity is switched off.
            await UniTask.WaitForFixedUpdate(ct);
            float delayStartTime = Time.fixedTime;
            DisableGravity();
            // While hovering through the delay, gravity is off and an upward force of 2 × mass is
            // added each step, which gives an acceleration of 2 units/s².
            while (Time.fixedTime - delayStartTime <= delay)
            {
                await UniTask.WaitForFixedUpdate(ct);
                rigidbody2D.AddForce(Vector2.up * (2f * rigidbody2D.mass));
            }

            EnableGravity();

            EnableGravity();

            float startTime = Time.fixedTime;
            const float groundCheckTimeout = 0.2f;

            bool validPress = false;

            // Downward acceleration is estimated from the change in velocity between physics
            // steps, and impact is detected from a sudden upward change.
            float vy = rigidbody2D.velocity.y;

            float a;
            do
            {
                float t = Time.fixedTime - startTime;

                // The press gives up silently, with no shake, after pressTimeout seconds, or after
                // 0.2 s if the body has not started accelerating downward.
                if (t >= pressTimeout || (t >= groundCheckTimeout && !validPress)) return;

                rigidbody2D.AddForce(Vector2.down * pressForce * forceMultiplier);
                await UniTask.WaitForFixedUpdate(ct);
                Vector2 velocity = rigidbody2D.velocity;
                a = (velocity.y - vy) / Time.fixedDeltaTime;

                vy = velocity.y;

                if (a < -1f) validPress = true;
            } while (!(a > 10));

            InteractionEffectSpawner.Instance.ShakeCamera(dropAttackCameraShakeGain, impactSound: true);

            evImpact.Post(gameObject);
        }

        public async UniTask LaserAsync(Transform target)
        {
            // The angle buffer is reused and reallocated only when the number of beamers changes.
            if (laserAngles == null || laserAngles.Length != beamers.Length) laserAngles = new float[beamers.Length];
            int i = 0;
            foreach (LaserBeamer beamer in beamers)
            {
                beamer.StartPointing();
                Vector2 v = target.position - beamer.transform.position;
                laserAngles[i] = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
                i++;
            }

            float startTime = Time.time;
            const float pointingTime = 3f;

            // For three seconds each beamer aims 10 units along its current angle, while that
            // angle is moved toward the target's direction with Math.ScaledLerp at 0.01.
            while (Time.time - startTime < pointingTime)
            {
                i = 0;
                foreach (LaserBeamer beamer in beamers)
                {
                    beamer.SetTarget((Vector2) (beamer.transform.position +
                                                Quaternion.Euler(0, 0, laserAngles[i]) * Vector2.right * 10));
                    Vector2 v = target.position - beamer.transform.position;
                    laserAngles[i] = Math.ScaledLerp(laserAngles[i], Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg, 0.01f);
                    i++;
                }

                await UniTask.Yield();
            }

            const float beamTime = 6f;

            foreach (LaserBeamer beamer in beamers)
            {
                beamer.StopPointing();
                beamer.StartBeam();
            }

            // The beams fire, but the angles stay fixed for one second before tracking resumes for
            // six seconds.
            await UniTask.Delay(TimeSpan.FromSeconds(1));

            startTime = Time.time;
            while (Time.time - startTime < beamTime)
            {
                i = 0;
                foreach (LaserBeamer beamer in beamers)
                {
                    beamer.SetTarget((Vector2) (beamer.transform.position +
                                                Quaternion.Euler(0, 0, laserAngles[i]) * Vector2.right * 10));
                    Vector2 v = target.position - beamer.transform.position;
                    laserAngles[i] = Math.ScaledLerp(laserAngles[i], Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg, 0.01f);
                    i++;
                }

                await UniTask.Yield();
            }

            // Beams stay on for half a second after tracking stops, so the whole attack takes
            // about 10.5 seconds.
            await UniTask.Delay(TimeSpan.FromSeconds(0.5f));

            foreach (LaserBeamer beamer in beamers)
            {
                beamer.StopBeam();
            }
        }

        public async UniTask ThrowAsync(AmorphousThetaDashHand.AmorphousThetaDashHandType handType,
            Transform throwTarget)
        {
            // Ties the hand's throw to this body's lifetime.
            CancellationToken thisCancellationToken = this.GetCancellationTokenOnDestroy();

            GameObject ball = Instantiate(ballPrefab, transform.position, Quaternion.identity);
            // A thrown ball lives for three seconds and sparks on touching the ground.
            ball.GetComponent<AmorphousThetaDashBall>().Init(this, 3f, true);

            switch (handType)
            {
                case AmorphousThetaDashHand.AmorphousThetaDashHandType.Left:
                    await leftHand.ThrowAsync(ball, throwTarget, thisCancellationToken);
                    break;
                case AmorphousThetaDashHand.AmorphousThetaDashHandType.Right:
                    await rightHand.ThrowAsync(ball, throwTarget, thisCancellationToken);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(handType), handType, null);
            }

            // The throw sound plays only after the hand's throw completes.
            evThrow.Post(gameObject);
        }


        private NormalMappedSpriteMaterialController materialControllerMain;
        private NormalMappedSpriteMaterialController materialControllerTop;

        /// <summary>
        /// The value becomes the outline alpha of both renderers; the RGB values come from the main
        /// renderer's outline colour.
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

        private float highlight;

        private void SetOutline(float a)
        {
            var col = materialControllerMain.OutlineColor;
            col.a = a;
            materialControllerMain.OutlineColor = col;
            materialControllerTop.OutlineColor = col;
        }

        public string LoggerName => "Amorphous-ThetaDash";
    }
}
