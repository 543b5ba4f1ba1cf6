/*
 * Draws a straight damaging beam with a LineRenderer and a matching EdgeCollider2D, runs it for a
 * set duration with an alpha fade, and then switches it off or destroys its GameObject. The
 * ShowLaser overloads that take positions lay out the line, the collider outline and the
 * hit-effect marker, store the timing settings, and then call the parameterless ShowLaser. That
 * parameterless ShowLaser starts the run, and OnActivated and AutoStart call it directly. Each
 * LateUpdate, UpdateLaser pins the object to the position captured at start, drives FadeControl
 * and ends the run. DefaultGradient, captured in Start, is the opaque reference that every fade
 * step scales from, so Start has to run before any ShowLaser call.
 */
using System;
using UnityEngine;
using JalneNix.Circuit;
using JalneNix.Interaction;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Ixrolor.Dialog;

namespace JalneNix.Objects
{
    [RequireComponent(typeof(EdgeCollider2D))]
    public class Laser : CircuitActivatable
    {
        [SerializeField] private LineRenderer _LineRenderer;
        [SerializeField] private EdgeCollider2D _EdgeCollider2D;
        [SerializeField] private Rigidbody2D _Rigidbody2D;

        [SerializeField]
        private GameObject _LaserHit;
        ParticleSystem LaserHitEffect;
        [SerializeField] private Vector3 LaserHitAngleAdjustment;
        [SerializeField] private float LaserHitPositionAdjustment;
        [SerializeField]
        private float LaserHitFade;
        Gradient DefaultGradient;
        [SerializeField]
        private bool AutoStart;
        [SerializeField]
        private bool Persistent;
        [SerializeField]
        private float Duration;
        [SerializeField]
        private float Fade;
        private float StartTime;
        [SerializeField]
        private bool AutoDestroy;
        private bool isRunning;

        [SerializeField]
        private float KnockBack;
        [SerializeField]
        private bool ShowHitEffect;

        [SerializeField] private AudioSource LaserSoundSource;
        [SerializeField] private AudioClip LaserSound;
        public bool EnableLaserSound { get; set; } = true;
        [SerializeField] private Material FriendMaterial;

        [SerializeField] private AK.Wwise.Event evShot;

        Material DefaultMaterial;

        private bool IsFriend;
        private Vector2 FixedPosition;

        protected override void Start()
        {
            // When the serialized references are unset, this falls back to components on this
            // object. DefaultMaterial keeps the material that SwitchFriendliness restores.
            if (!_LineRenderer) _LineRenderer = GetComponent<LineRenderer>();
            DefaultMaterial = _LineRenderer.sharedMaterial;

            if (!_EdgeCollider2D) _EdgeCollider2D = GetComponent<EdgeCollider2D>();

            // LaserHitEffect is not serialized, so it starts unset and is fetched from the
            // _LaserHit object, either here or in the positioned ShowLaser.
            if (!LaserHitEffect)
            {
                LaserHitEffect = _LaserHit.GetComponent<ParticleSystem>();
            }

            _EdgeCollider2D.enabled = false;

            // The authored gradient is kept as the opaque reference. The line is shown with the
            // same colours but with every alpha key set to zero, so the beam stays invisible until
            // ShowLaser restores DefaultGradient.
            DefaultGradient = _LineRenderer.colorGradient;
            _LineRenderer.colorGradient = new Gradient()
            {
                alphaKeys = DefaultGradient.alphaKeys.Select(a => { a.alpha = 0; return a; }).ToArray(),
                colorKeys = DefaultGradient.colorKeys,
                mode = DefaultGradient.mode
            };

            // The isRunning check stops AutoStart from restarting a beam that an earlier ShowLaser
            // call already started.
            if (AutoStart == true && !isRunning)
            {
                ShowLaser();
            }
        }

        /// <summary>
        /// IsFriend decides the owner type of every Attack this beam deals. The material falls back
        /// to the one captured in Start when no FriendMaterial is assigned.
        /// </summary>
        public void SwitchFriendliness(bool friend)
        {
            IsFriend = friend;

            if (friend && FriendMaterial)
            {
                _LineRenderer.sharedMaterial = FriendMaterial;
            }
            else
            {
                _LineRenderer.sharedMaterial = DefaultMaterial;
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            if (!isRunning)
            {
                ShowLaser();
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// This runs after all Update calls, so the pinned position and the fade take effect after
        /// anything that moved the object this frame.
        /// </summary>
        void LateUpdate()
        {
            UpdateLaser();
        }

        void UpdateLaser()
        {
            if (isRunning)
            {
                // Writing the captured world position back every frame keeps the beam where it
                // fired, even if its parent moves afterwards.
                transform.position = FixedPosition;

                float passed = Time.time - StartTime;


                // A persistent beam keeps the elapsed time at zero, so the end-of-run check below
                // never fires.
                if (Persistent) passed = 0;

                // When the object is unrotated but mirrored in world space by a parent, the local
                // x scale is negated to cancel the mirror, and y and z are reset to 1.
                if (transform.rotation == Quaternion.identity && transform.lossyScale.x < 0)
                {
                    transform.localScale = new Vector3(transform.localScale.x * -1, 1, 1);
                }

                FadeControl(passed);

                // A negative Duration disables both the fade and the end of the run. Example: with
                // Duration 1.5, the beam stops at the first LateUpdate after 1.5 s have passed.
                // The collider goes off and, with AutoDestroy, the whole GameObject is destroyed.
                if (Persistent == false && Duration >= 0 && passed >= Duration)
                {
                    isRunning = false;
                    _EdgeCollider2D.enabled = false;


                    if (AutoDestroy == true)
                        Destroy(gameObject);
                }
            }
        }

        void FadeControl(float passed)
        {
            // The fade starts at Duration - Fade, and the collider stays off from then on. The
            // factor r runs linearly from 1 to 0 across the fade window. With Duration 1.5 and
            // Fade 1, passed 0.5 gives r 1, passed 1.0 gives 0.5 and passed 1.5 gives 0; clamping
            // holds r within 0..1.
            if (Duration >= 0 && passed >= Duration - Fade)
            {
                _EdgeCollider2D.enabled = false;
                var r = (passed - (Duration - Fade)) / Fade * -1 + 1;
                r = Mathf.Clamp01(r);
                // Each authored alpha key is scaled by r, so the relative transparency along the
                // line is kept while the whole beam dims.
                _LineRenderer.colorGradient = new Gradient()
                {
                    alphaKeys = DefaultGradient.alphaKeys.Select(a => { a.alpha *= r; return a; }).ToArray(),
                    colorKeys = DefaultGradient.colorKeys,
                    mode = DefaultGradient.mode
                };

            }
            else
            {
                _LineRenderer.colorGradient = DefaultGradient;
            }
        }

        // The default beam is lit for 0.5 s before its 1 s fade, which also ends its damage.
        private static readonly float DefaultDuration = 1.5f;
        private static readonly float DefaultFade = 1f;

        public void ShowLaser()
        {
            // This starts the run with whatever geometry and timing were last set. StartTime is
            // assigned only by the overload taking start and end, so calling this method alone
            // reuses the previous start time.
            LaserHitEffect.Play();
            _LineRenderer.colorGradient = DefaultGradient;

            isRunning = true;

            // If the collider is already on from a previous shot, it is turned off and then
            // re-enabled on the next frame through UniRx. This makes colliders still inside the
            // beam register as new entries, so they take damage again.
            if (_EdgeCollider2D.enabled)
            {
                _EdgeCollider2D.enabled = false;
                Observable.NextFrame().Subscribe(_ => 
                {
                    _EdgeCollider2D.enabled = true;
                });
            }
            else
            {
                _EdgeCollider2D.enabled = true;
            }

            // Both a Unity one-shot clip and a Wwise event play. LaserIrradiator clears
            // EnableLaserSound while its aim ray ends far from the aimed point.
            if (EnableLaserSound == true)
            {
                LaserSoundSource.PlayOneShot(LaserSound);
                evShot.Post(gameObject);
            }

            // A parented laser snaps back to its parent's origin before its world position is
            // captured for UpdateLaser to pin. Calling UpdateLaser right away applies the first
            // fade state in the same frame.
            if (transform.parent) transform.localPosition = Vector2.zero;
            FixedPosition = transform.position;
            UpdateLaser();
        }

        /// <summary>
        /// The direction is used as the local end point from the object's origin, so its length
        /// sets the beam's length. Duration and fade use the 1.5 s and 1 s defaults.
        /// </summary>
        public void ShowLaser(Vector2 direction, bool autoDestroy, bool showHitEffect)
        {
            ShowLaser(direction, DefaultDuration, DefaultFade, autoDestroy, showHitEffect);
        }

        public void ShowLaser(Vector2 direction, float duration, float fade, bool autoDestroy, bool showHitEffect)
        {
            ShowLaser(Vector2.zero, direction, true, duration, fade, autoDestroy, showHitEffect);
        }

        public void ShowLaser(Vector2 start, Vector2 end, bool isLocal, bool autoDestroy, bool showHitEffect)
        {
            ShowLaser(start, end, isLocal, DefaultDuration, DefaultFade, autoDestroy, showHitEffect);
        }

        public void ShowLaser(Vector2 start, Vector2 end, bool isLocal, float duration, float fade, bool autoDestroy, bool showHitEffect)
        {
            // The line is drawn in local space. World start and end points are therefore converted
            // with InverseTransformPoint first, while local points are used as given.
            _LineRenderer.useWorldSpace = false;

            Vector2 localStart = start;
            Vector2 localEnd = end;
            if (!isLocal)
            {
                localStart = transform.InverseTransformPoint(start);
                localEnd = transform.InverseTransformPoint(end);
            }

            _LineRenderer.SetPosition(0, localStart);
            _LineRenderer.SetPosition(1, localEnd);

            // The offset is the beam direction turned 90 degrees and scaled to 0.2, which makes
            // the outline 0.4 units wide. Example: a local beam from (0,0) to (5,0) gets offset
            // (0,0.2) and outline points (0,0.2), (5,0.2), (5,-0.2), (0,-0.2).
            Vector2 offset = Quaternion.Euler(0, 0, 90) * (localEnd - localStart).normalized * 0.2f;


            _EdgeCollider2D.points = new Vector2[]{
            localStart + offset, localEnd + offset, localEnd - offset, localStart - offset
        };

            _EdgeCollider2D.offset = Vector2.zero;

            if (!LaserHitEffect)
            {
                LaserHitEffect = _LaserHit.GetComponent<ParticleSystem>();
            }
            // The hit marker sits LaserHitPositionAdjustment units past the end, measured along
            // the beam, in local or world space to match the inputs. It is turned to face along
            // the beam before LaserHitAngleAdjustment is applied.
            if (isLocal)
            {
                _LaserHit.transform.localPosition = end + ((end - start).normalized * LaserHitPositionAdjustment);
            }
            else
            {
                _LaserHit.transform.position = end + ((end - start).normalized * LaserHitPositionAdjustment);
            }
            _LaserHit.transform.rotation = Quaternion.FromToRotation(Vector2.right, end - start) * Quaternion.Euler(LaserHitAngleAdjustment);

            // These stored values drive UpdateLaser and FadeControl for the run started below.
            StartTime = Time.time;
            Duration = duration;
            Fade = fade;
            AutoDestroy = autoDestroy;
            ShowHitEffect = showHitEffect;

            ShowLaser();
        }

        /// <summary>
        /// Attack power is fixed at 1, and contacts with colliders on this object itself are
        /// ignored.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject == gameObject) return;

            var target = collision.gameObject.GetComponent<IDamageable>();
            target?.Attack(new Attack() { Owner = gameObject, Power = 1, OwnerEntityType = IsFriend ? EntityType.Friend : EntityType.Enemy });
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Contacts come from the beam's own collider, capped at 20, not from the collision
            // argument. Each touched rigidbody has its velocity cleared and gets an impulse of
            // mass times KnockBack against the contact normal. The speed change therefore equals
            // KnockBack whatever the mass: mass 2 and KnockBack 3 give an impulse of 6 and a speed
            // of 3.
            ContactPoint2D[] points = new ContactPoint2D[20];
            int count = _EdgeCollider2D.GetContacts(points);

            List<GameObject> hits = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                if (points[i].collider.gameObject == gameObject) continue;

                if (points[i].rigidbody) points[i].rigidbody.velocity = Vector2.zero;
                points[i].rigidbody?.AddForce(points[i].normal * points[i].rigidbody.mass * -KnockBack, ForceMode2D.Impulse);
                var target = points[i].collider.gameObject.GetComponent<IDamageable>();

                // The hits list keeps a GameObject that touches at several contact points from
                // being attacked more than once per collision event.
                if (target != null && !hits.Contains(points[i].collider.gameObject))
                {
                    target.Attack(new Attack() 
                    { 
                        Owner = gameObject, 
                        Power=1,
                        OwnerEntityType = IsFriend ? EntityType.Friend : EntityType.Enemy
                    });
                    hits.Add(points[i].collider.gameObject);
                }
            }
        }
    }
}
