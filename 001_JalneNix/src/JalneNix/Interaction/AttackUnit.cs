/*
 * Applies one Attack to each IDamageable found in an area, and lives for a single play of its
 * animation. Callers must call Initialize before Execute. Execute overlaps either the HitBox
 * collider or a circle of _Radius against the target layers and calls Attack on each damageable it
 * finds. Any success sets hit, which Update reads to request one hit-stop from TimeManager once
 * the animation passes a random point. Update also destroys the object when the animation's
 * normalized time goes past 1.
 */
using UnityEngine;

namespace JalneNix.Interaction
{
    public class AttackUnit : MonoBehaviour
    {
        [SerializeField] private Animator _Animator;
        [SerializeField] private float StopTime = 0.2f;
        [SerializeField] private Collider2D HitBox;

        private bool hitStopped = false;

        private Attack _Attack;
        private float _Radius;
        private LayerMask _Target;
        private bool EnableHitStop = true;
        private bool DestroyOnNoHit;

        /// <summary>
        /// Shared buffer for the non-allocating overlap queries, so at most 20 colliders are
        /// processed per Execute.
        /// </summary>
        private Collider2D[] OverlapResult = new Collider2D[20];
        private bool hit = false;
        private bool isInitialized = false;
        /// <summary>
        /// Static, so every AttackUnit shares one filter; Execute overwrites its layer mask and
        /// flags just before each query.
        /// </summary>
        private static ContactFilter2D DefaultContactFilter = new ContactFilter2D();
        
        private TimeManager timeManager;
        /// <summary>
        /// Looks TimeManager up in SubsystemManager on first access and caches it for later frames.
        /// </summary>
        protected TimeManager TimeManager
        {
            get
            {
                if(timeManager == null)
                {
                    timeManager = SubsystemManager.GetSystem<TimeManager>();
                }

                return timeManager;
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
            // Normalized time of the current state on layer 0: 0 at its start, 1 after one full
            // play.
            var progress = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            if (EnableHitStop)
            {
                // A fresh threshold between 0.1 and 0.2 is drawn every frame, replacing the
                // serialized StopTime, and the same value is passed on to TimeManager.
                StopTime = UnityEngine.Random.Range(0.1f, 0.2f);
            
                // hitStopped limits this to one request per unit; for example, after a hit, a
                // frame at progress 0.16 with a drawn threshold of 0.15 sends the request with
                // 0.15.
                if (hit && !hitStopped && progress > StopTime)
                {
                    hitStopped = true;
                    TimeManager.RequestStopInGameSequence(StopTime, false);
                }
            }
            // Once the state has played through, the unit removes itself whether or not anything
            // was hit.
            if (progress > 1f)
            {
                Destroy(gameObject);
            }

        }

        public void Initialize(Attack attack, float radius, LayerMask target, bool enableHitStop = true, bool destroyOnNoHit = false)
        {
            DestroyOnNoHit = destroyOnNoHit;
            _Attack = attack;
            _Radius = radius;
            _Target = target;
            EnableHitStop = enableHitStop;
            isInitialized = true;
        }

        public bool Execute()
        {
            // Without Initialize the Attack and target mask are unset, so the call only logs a
            // warning and reports no hit.
            if(!isInitialized)
            {
                Debug.LogWarning("AttackUnit.Execute() has been called before being initialized. Call Initialize() before execution.");
                return false;
            }

            var isSucceeded = false;
            var count = 0;
            if(HitBox)
            {
                DefaultContactFilter.layerMask = _Target;
                DefaultContactFilter.useLayerMask = true;
                DefaultContactFilter.useTriggers = true;
                // Triggers are included, so trigger colliders on the target layers count as well.
                count = Physics2D.OverlapCollider(HitBox, DefaultContactFilter, OverlapResult);

            }
            else
            {
                // With no HitBox assigned, a circle of _Radius around the unit's position is
                // queried instead.
                count = Physics2D.OverlapCircleNonAlloc(transform.position, _Radius, OverlapResult, _Target);
            }

            for (int i = 0; i < count; i++)
            {
                // Colliders with no IDamageable are skipped; the call succeeds when at least one
                // target's Attack returns true.
                var target = OverlapResult[i].GetComponent<IDamageable>();
                if (target != null)
                {
                    var result = target.Attack(_Attack);
                    if (result)
                    {
                        isSucceeded = true;
                        hit = true;
                    }
                }
            }
            // A unit that missed everything is removed at once when asked for.
            if (!isSucceeded && DestroyOnNoHit) Destroy(gameObject);
            return isSucceeded;
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawSphere(transform.position, _Radius);
        }
    }
}
