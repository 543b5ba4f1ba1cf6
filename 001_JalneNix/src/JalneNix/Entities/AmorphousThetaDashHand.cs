/*
 * Moves a hand toward a home point. Each physics step, a damped spring pulls it toward that point
 * plus a smooth noise wobble. Start records the parent as the anchor and the local position as the
 * offset, then unparents the hand, so FixedUpdate can keep chasing anchor position plus offset.
 * Callers can pin the hand to a fixed world point, swap its open or closed sprite, shut it down,
 * or run ThrowAsync. ThrowAsync holds an object at a throw pose, sweeps back home and launches the
 * object toward a target. While isThrowing or IsShutdown is set, FixedUpdate does no steering.
 */
namespace JalneNix.Entities
{
    public class AmorphousThetaDashHand : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private JalneNix.Entities.AmorphousThetaDashHand.AmorphousThetaDashHandType handType;
        [UnityEngine.SerializeField]
        private UnityEngine.SpriteRenderer spriteRenderer;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite openedSprite;
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite closedSprite;
        [UnityEngine.SerializeField]
        private System.Single trackForce = 1f;
        [UnityEngine.SerializeField]
        private System.Single linearDrag = 1f;
        [UnityEngine.SerializeField]
        private System.Single randomOffsetSpeed = 1f;
        [UnityEngine.SerializeField]
        private System.String indicatorEmissionProperty = "_EmissionColor";
        [UnityEngine.SerializeField]
        private UnityEngine.Vector2 throwPosition;
        [UnityEngine.SerializeField]
        private System.Single throwAngle;
        [UnityEngine.SerializeField]
        private UnityEngine.Transform grabAnchor;
        [UnityEngine.SerializeField]
        private UnityEngine.Rigidbody2D rigidbody2D;
        private System.Boolean isHandClosed;
        /// <summary>
        /// This is the parent captured in Start, and it is null until Start runs, so FixedUpdate
        /// and ThrowAsync depend on Start having happened first.
        /// </summary>
        private UnityEngine.Transform anchor;
        private UnityEngine.Vector2 offset;
        /// <summary>
        /// This velocity is integrated by hand in FixedUpdate rather than by the Rigidbody2D, and
        /// it persists across pinning and throws.
        /// </summary>
        private UnityEngine.Vector2 currentVelocity;
        /// <summary>
        /// A random phase in [0, 100] that keeps several hands from sampling the same noise values
        /// at the same moment.
        /// </summary>
        private System.Single randomOffsetTimeOffset;
        /// <summary>
        /// When true the hand steers toward anchor plus offset; when false it is held at
        /// unbindedPosition.
        /// </summary>
        private System.Boolean bindedToParent = true;
        private UnityEngine.Vector2 unbindedPosition;
        private System.Boolean isThrowing;
        private System.Boolean IsShutdown
        {
            get;
            set;
        }

        /// <summary>
        /// An editor callback that fills the renderer reference from the same GameObject.
        /// </summary>
        private void Reset()
        {
            this.spriteRenderer = this.GetComponent<UnityEngine.SpriteRenderer>();
        }

        private void Start()
        {
            var transform = this.transform;
            this.anchor = transform.parent;
            // The offset is a parent-local position, but FixedUpdate adds it to the anchor's world
            // position, so the two agree only under an unscaled, unrotated parent.
            this.offset = transform.localPosition;
            this.transform.SetParent(null);
            this.randomOffsetTimeOffset = UnityEngine.Random.Range(0f, 100f);
        }

        private void Update()
        {
        }

        /// <summary>
        /// Turns on physics simulation for the attached Rigidbody2D and blacks out the emission
        /// colour. Setting the flag stops FixedUpdate from steering afterwards.
        /// </summary>
        public void Shutdown()
        {
            this.rigidbody2D.simulated = true;
            this.spriteRenderer.material.SetColor(this.indicatorEmissionProperty, UnityEngine.Color.black);
            this.IsShutdown = true;
        }

        private void FixedUpdate()
        {
            // Throwing and shutdown both take precedence over pinning.
            if (this.isThrowing) return;
            if (this.IsShutdown) return;
            if (!this.bindedToParent)
            {
                // A pinned hand snaps straight to the point each step, and currentVelocity is left
                // as it was.
                transform.position = this.unbindedPosition;
                return;
            }
            var anchorPosition = (UnityEngine.Vector2) anchor.position + offset;
            var randomOffsetValue = this.GetRandomOffset(
                UnityEngine.Time.fixedTime * this.randomOffsetSpeed + this.randomOffsetTimeOffset);
            // Despite its name, this is the displacement from the hand to the target. Example:
            // anchor (0,0), offset (1,0), noise (0.2,-0.1) and hand at (0.5,0) give (0.7,-0.1),
            // and a trackForce of 2 scales that to (1.4,-0.2).
            var goalPosition = anchorPosition + randomOffsetValue - (UnityEngine.Vector2) transform.position;
            goalPosition *= this.trackForce;
            // The force also subtracts the velocity, so together with drag the effective damping
            // is (1 + linearDrag) times the velocity.
            var force = goalPosition - this.currentVelocity;
            var drag = -this.currentVelocity * this.linearDrag;

            // When the hand is moving away from its target, the correction is multiplied by five
            // so an overshoot reverses quickly.
            if (UnityEngine.Vector2.Dot(this.currentVelocity, goalPosition) < 0)
            {
                force *= 5f;
            }
            
            // Velocity is updated before position, so the position step uses the new velocity.
            this.currentVelocity += (force + drag) * UnityEngine.Time.fixedDeltaTime;

            transform.position += (UnityEngine.Vector3) (this.currentVelocity * UnityEngine.Time.fixedDeltaTime);
        }

        /// <summary>
        /// Perlin noise is mapped from about [0,1] to about [-1,1]. Different second coordinates
        /// keep the x and y axes independent, and the instance ID separates one hand from another.
        /// </summary>
        private UnityEngine.Vector2 GetRandomOffset(System.Single time)
        {
            var x = UnityEngine.Mathf.PerlinNoise(time, 20f + GetInstanceID()) * 2f - 1f;
            var y = UnityEngine.Mathf.PerlinNoise(time, 10f + GetInstanceID()) * 2f - 1f;
            return new UnityEngine.Vector2(x, y);
        }

        public void OpenHand()
        {
            this.spriteRenderer.sprite = this.openedSprite;
        }

        public void CloseHand()
        {
            this.spriteRenderer.sprite = this.closedSprite;
        }

        public void BindToParent()
        {
            this.bindedToParent = true;
        }

        public void SetUnbindedPosition(UnityEngine.Vector2 position)
        {
            this.bindedToParent = false;
            this.unbindedPosition = position;
        }

        /// <summary>
        /// Needs Start to have run, because it reads anchor. The grabbed object rides on grabAnchor
        /// and is released partway through the return sweep.
        /// </summary>
        public async Cysharp.Threading.Tasks.UniTask ThrowAsync(UnityEngine.GameObject grabTarget,
            UnityEngine.Transform throwTarget,
            System.Threading.CancellationToken ct)
        {
            this.isThrowing = true;
            // Physics on the object is switched off so that it follows the hand rigidly while
            // held.
            grabTarget.transform.SetParent(this.grabAnchor);
            grabTarget.transform.localPosition = UnityEngine.Vector2.zero;
            var rigidbody = grabTarget.GetComponent<UnityEngine.Rigidbody2D>();
            if (rigidbody)
            {
                rigidbody.simulated = false;
            }

            // The home point is captured once here, so the sweep ignores any anchor movement
            // during the delay.
            var anchorPosition = (UnityEngine.Vector2) this.anchor.position + this.offset;
            this.transform.position = anchorPosition + this.throwPosition;
            this.transform.rotation = UnityEngine.Quaternion.Euler(0, 0, this.throwAngle);
            
            // Holds the throw pose for one second before the sweep starts.
            await Cysharp.Threading.Tasks.UniTask.Delay(System.TimeSpan.FromSeconds(1), cancellationToken: ct);
            
            var dur = 0.2f;
            var startTime = UnityEngine.Time.time;

            while (UnityEngine.Time.time - startTime < dur)
            {
                var t = (UnityEngine.Time.time - startTime) / dur;
                // Squaring t gives an ease-in. Example: 0.1 s into the 0.2 s sweep, t = 0.5² =
                // 0.25.
                t *= t;

                // Release happens once the eased t passes 0.3, about 0.11 s into the sweep. The
                // parent check makes the release run only once.
                if (t > 0.3f && grabTarget.transform.parent != null)
                {
                    grabTarget.transform.SetParent(null);
                    if (rigidbody)
                    {
                        rigidbody.simulated = true;

                        UnityEngine.Vector2 direction = default;
                        
                        // The launch direction comes from the hand type alone, pointing left or
                        // right slightly upward, and ignores where the target lies; any other enum
                        // value throws.
                        switch (this.handType)
                        {
                            case JalneNix.Entities.AmorphousThetaDashHand.AmorphousThetaDashHandType.Left:
                                direction = new UnityEngine.Vector2(-1, 0.2f).normalized;
                                break;
                            case JalneNix.Entities.AmorphousThetaDashHand.AmorphousThetaDashHandType.Right:
                                direction = new UnityEngine.Vector2(1, 0.2f).normalized;
                                break;
                            default:
                                throw new System.ArgumentOutOfRangeException();
                        }

                        var grav = UnityEngine.Physics2D.gravity.magnitude;
                        // Only the absolute horizontal and vertical distances are used, so the
                        // target's side does not affect the speed.
                        var deltaPosition = (UnityEngine.Vector2) (this.grabAnchor.position - throwTarget.position);

                        var dx = UnityEngine.Mathf.Abs(deltaPosition.x);
                        var dy = UnityEngine.Mathf.Abs(deltaPosition.y);

                        var theta = UnityEngine.Mathf.Atan2(direction.y, direction.x);
                        var cos = UnityEngine.Mathf.Cos(theta);

                        // Launch speed for a ballistic arc at angle theta toward the target.
                        // Absolute distances keep the denominator positive. Example: direction (1,
                        // 0.2) gives sin 2θ ≈ 0.385 and cos²θ ≈ 0.962, so with g = 9.81, dx = 4
                        // and dy = 1, v0 ≈ sqrt(156.96 / 3.464) ≈ 6.73.
                        var v0 = UnityEngine.Mathf.Sqrt(grav * dx * dx / (dx * UnityEngine.Mathf.Sin(2 * theta) +
                                                                          2 * dy * cos * cos));
                        
                        rigidbody.velocity = direction * v0;
                    }
                }
                
                // Lerps from the throw pose back to home and unwinds the tilt over the same t.
                this.transform.position = UnityEngine.Vector2.Lerp(anchorPosition + this.throwPosition, anchorPosition,
                    t);
                this.transform.rotation =
                    UnityEngine.Quaternion.Euler(0, 0, UnityEngine.Mathf.Lerp(this.throwAngle, 0, t));
                await Cysharp.Threading.Tasks.UniTask.Yield(Cysharp.Threading.Tasks.PlayerLoopTiming.Update, ct);
            }

            // Detaches the object even if the loop ended before the release branch ran, for
            // example when one frame spans most of the 0.2 s.
            if (grabTarget.transform.parent != null)
            {
                grabTarget.transform.SetParent(null);
            }

            // Final snap home, after which FixedUpdate resumes steering.
            this.transform.position = anchorPosition;
            this.transform.rotation = UnityEngine.Quaternion.identity;
            this.isThrowing = false;
        }

        /// <summary>
        /// Draws the noise-shifted target point; before Start the anchor is null, so the current
        /// position is used as the base.
        /// </summary>
        private void OnDrawGizmos()
        {
            var position = (UnityEngine.Vector2) transform.position;
            if (anchor)
            {
                position = (UnityEngine.Vector2) anchor.position + this.offset;
            }

            var randomOffsetValue = this.GetRandomOffset(
                UnityEngine.Time.fixedTime * this.randomOffsetSpeed + this.randomOffsetTimeOffset);
            position += randomOffsetValue;

            UnityEngine.Gizmos.DrawWireSphere(position, 0.5f);
        }

        /// <summary>
        /// Selects the throw direction in ThrowAsync.
        /// </summary>
        public enum AmorphousThetaDashHandType
        {
            Left,
            Right
        }
    }
}
