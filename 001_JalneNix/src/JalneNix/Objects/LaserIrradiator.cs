/*
 * Runs a turret that locks onto the player, shows a particle pointing line for a charge time,
 * fires its Laser once, and waits out a cool time before aiming again. Initialize gates Update.
 * While the turret is unpossessed and AutoTarget is on, PlayerCheck runs every
 * TargetCheckInterval. Once a soul possesses the turret, Operate steers the aim and can fire
 * early. Both paths share IsAiming, AimedTime, AimedPosition and IsCooling: aiming, firing once,
 * then cooling until ChargeTime + CoolTime after AimedTime.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using JalneNix.Operation;
using UnityEngine;

namespace JalneNix.Objects
{
    public class LaserIrradiator : DefaultPossessable, IInitializable
    {
        [SerializeField] private PossessableInfoAsset possessableInfo;
        public override IPossessableInfo PossessableInfo => possessableInfo;
        [SerializeField] private Laser _Laser;
        [SerializeField] private LayerMask TargetLayer;

        [SerializeField] private Transform pointingLaserPivot;
        [SerializeField] private ParticleSystem pointingLaser;
        [SerializeField] private float pointingLaserDensity = 20;
        [SerializeField] private int pointingLaserMaxEmission = 1000;
        
        //　プレイヤーをチェックする間隔（秒）
        [SerializeField] private float TargetCheckInterval;
        //　索敵範囲
        [SerializeField] private float TargetCheckRadius;
        //　レーザーの溜め時間
        [SerializeField] private float ChargeTime;
        //　レーザー照射後に次の照射を行うまでの時間
        [SerializeField] private float CoolTime;
        [SerializeField] private LayerMask LaserHitLayer;
        [SerializeField] private bool InitializeOnStart = false;
        [SerializeField] private bool AutoTarget = true;
        /// <summary>
        /// Starting at float.MinValue makes the first automatic check due on the first initialized
        /// Update.
        /// </summary>
        private float PlayerCheckLastTime = float.MinValue;

        [SerializeField]
        private AudioSource PointingSoundSource;
        private float PointingSoundSourceDefaultVolume;

        private RaycastHit2D[] aimHits = new RaycastHit2D[20];

        bool IsInitialized = false;

        Vector2 AimedPosition;
        float AimedTime;
        bool IsAiming;
        bool IsCooling;

        [SerializeField] private bool Possessable;

        [SerializeField] private Entities.EntityAmorphousBeta _EntityAmorphousBeta;

        [SerializeField] private Rigidbody2D[] ignoreBodies;

        /// <summary>
        /// Starting at negative infinity lets the first Act1 press through the 0.2 s debounce.
        /// </summary>
        private float OperatedShootTime = float.NegativeInfinity;
        private float OperatedPointingAngle;

        [SerializeField] private Wwise.WwiseBGMSource pointingSound;

        public override Vector2 Position => transform.position;

        public override ActionInfo ActionInfo
        {
            // Only a turret flagged Possessable offers the player's default possession action;
            // otherwise none is returned.
            get
            {
                if (Possessable) return PlayerSystem.PossessableDefaultAction;
                return null;
            }
        }

        /// <summary>
        /// Later calls return at once. The volume is cached after one yielded frame, and Update
        /// does nothing until the flag is set.
        /// </summary>
        public async UniTask Initialize()
        {
            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;

            await UniTask.Yield();

            PointingSoundSourceDefaultVolume = PointingSoundSource.volume;
        }

        void Start()
        {
            if (InitializeOnStart)
                Initialize().Forget();
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.DrawLine(transform.position, AimedPosition);
        }

        /// <summary>
        /// プレイヤーのいる方向を向く
        /// </summary>
        public void TargetPlayer()
        {
            // A request is ignored while an aim cycle is running. An accepted request also resets
            // the timer used by the automatic checks.
            if (IsAiming == false)
            {
                PlayerCheckLastTime = Time.time;
                PlayerCheck();
            }
        }

        void Update()
        {
            if (!IsInitialized)
            {
                return;
            }

            // Automatic checks happen only while nobody possesses the turret and no cycle is
            // active.
            if (CurrentSoul == null && AutoTarget && !IsAiming && Time.time - PlayerCheckLastTime >= TargetCheckInterval)
            {
                PlayerCheckLastTime = Time.time;
                PlayerCheck();
            }

            if (IsAiming)
            {
                //照準開始からの経過時間
                float passed = Time.time - AimedTime;

                Vector2 d = AimedPosition - (Vector2)transform.position;

                // The first hit that is not on an ignored body sets how far the pointing line and
                // the shot reach; with no hit, both use 100 units. Sounds are enabled only when
                // that hit lies within 10 units of the aimed point.
                int hitCount = Physics2D.RaycastNonAlloc(transform.position, d, aimHits, 100f, LaserHitLayer);

                RaycastHit2D aimHit = aimHits.Take(hitCount)
                    .FirstOrDefault(h => !ignoreBodies.Contains(h.rigidbody));
                float laserDistance = 100;

                if (aimHit)
                {
                    if (Vector2.Distance(aimHit.point, AimedPosition) <= 10f)
                    {
                        _Laser.EnableLaserSound = true;
                        PointingSoundSource.volume = PointingSoundSourceDefaultVolume;
                    }
                    else
                    {
                        _Laser.EnableLaserSound = false;
                        PointingSoundSource.volume = 0;
                    }
                    laserDistance = aimHit.distance;
                }

                // The particle shape is stretched to the hit distance and centred at half of it.
                // Emission grows with length up to the cap: density 20 over 30 units gives 600 per
                // second, while 80 units would give 1600 and is held at 1000.
                pointingLaserPivot.rotation = Quaternion.FromToRotation(Vector2.right, AimedPosition - (Vector2)transform.position);
                var s = pointingLaser.shape;
                var scale = s.scale;
                scale.x = laserDistance;
                s.scale = scale;
                pointingLaser.transform.localPosition = new Vector3(laserDistance * 0.5f, 0, 0);

                var emission = pointingLaser.emission;
                emission.rateOverTimeMultiplier = Mathf.Min(pointingLaserMaxEmission, laserDistance * pointingLaserDensity);

                //サーチャーからのレーザーについての処理
                if (!(passed < ChargeTime))
                {

                    if (!IsCooling)
                    {
                        if (PointingSoundSource)
                        {
                            PointingSoundSource.Stop();
                        }
                        pointingLaser.Stop(false, ParticleSystemStopBehavior.StopEmitting);

                        pointingSound.Stop();
                        IsCooling = true;

                        // The shot runs in world space, from one unit along the aim from the
                        // laser's own position out to laserDistance. It lasts 1.5 s with a 1 s
                        // fade and does not auto-destroy.
                        _Laser.ShowLaser((Vector2)_Laser.transform.position + d.normalized * 1f, //できる限り被らないように調整
                                 (Vector2)_Laser.transform.position + d.normalized * laserDistance, false, 1.5f, 1f, false, true);
                    }
                    else
                    {
                        if (passed >= ChargeTime + CoolTime)
                        {
                            IsCooling = false;
                            IsAiming = false;
                        }
                    }

                }
            }
        }

        void PlayerCheck()
        {
            var player = PlayerSystem?.Yokaze;

            if (!player) return;

            // Only the player's own GameObject counts as a target. The aim point is the player's
            // position at this moment and does not follow them during the charge.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, TargetCheckRadius, TargetLayer);

            GameObject target = null;
            foreach (var col in colliders)
            {
                if (col.gameObject == player.gameObject)
                {
                    target = col.gameObject;
                }
            }

            if (target)
            {
                IsAiming = true;
                AimedPosition = target.transform.position;
                if (PointingSoundSource)
                {
                    PointingSoundSource.Play();
                }

                AimedTime = Time.time;

                pointingLaser.Play();

                pointingSound.Play();

                // Sounds start muted. Update raises them once the aim ray ends within 10 units of
                // the aimed point.
                _Laser.EnableLaserSound = false;
                PointingSoundSource.volume = 0;
            }
        }

        public override bool Possess(ISoul soul)
        {
            // A second soul is refused while one is inside. The friendly-attack flag follows the
            // soul type, and the laser always switches to friend. The current facing is stored in
            // radians as the starting aim angle.
            if (CurrentSoul != null)
            {
                return false;
            }
            if (!base.Possess(soul))
            {
                return false;
            }

            if (_EntityAmorphousBeta)
            {
                if (soul.SoulType == SoulType.Friend)
                {
                    _EntityAmorphousBeta.IgnoreFriendAttack = true;
                }
                else
                {
                    _EntityAmorphousBeta.IgnoreFriendAttack = false;
                }
            }
            OperatedPointingAngle = Vector2.SignedAngle(Vector2.right, transform.right) * Mathf.Deg2Rad;
            _Laser.SwitchFriendliness(true);
            return true;
        }

        public override bool Leave(ISoul soul)
        {
            // Only after the base class accepts the leave does the laser go back to its enemy
            // setting and the friendly-attack flag get cleared.
            if (base.Leave(soul) == false) return false;
            _Laser.SwitchFriendliness(false);
            if (_EntityAmorphousBeta)
            {
                _EntityAmorphousBeta.IgnoreFriendAttack = false;
            }
            return true;
        }

        public override void Operate(OperationInput _operation)
        {
            // Input is ignored during cooling. Each call turns the aim angle by minus the
            // horizontal axis times deltaTime times 1.5 radians, so a positive axis turns it
            // clockwise. The aim point is one unit from the turret, along Vector2.left rotated by
            // that angle. AimedTime is reset on every call, so the charge never finishes on its
            // own while the player steers.
            if (!IsCooling)
            {
                if (!pointingLaser.isPlaying)
                {
                    pointingLaser.Play();
                }
                OperatedPointingAngle += -_operation.HorizontalAxis * Time.deltaTime * 1.5f;
                IsAiming = true;
                AimedTime = Time.time;
                AimedPosition = transform.position + Quaternion.Euler(0, 0, OperatedPointingAngle * Mathf.Rad2Deg) * Vector2.left;

                if (PointingSoundSource && !PointingSoundSource.isPlaying)
                {
                    PointingSoundSource.Play();
                }

                // Pressing Act1 backdates AimedTime by ChargeTime, so the next Update fires at
                // once. Presses within 0.2 s of the last shot are ignored.
                if (_operation.Act1.ButtonDown && Time.time - OperatedShootTime > 0.2f)
                {
                    AimedTime = Time.time - ChargeTime;
                    OperatedShootTime = Time.time;
                }
            }
        }
    }
}
