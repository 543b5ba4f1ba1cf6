/*
 * Moves this object toward a target every frame, either the player's current body or a transform
 * set by SetOverrideTarget, using a damping factor that depends on which one is in use. In Manual
 * mode the target is ignored and the T, G, F and H keys move it instead. SetupTracker must supply
 * the PlayerSystem before the player can be followed.
 */
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace JalneNix.MainSystems
{
    public class PlayerTracker : MonoBehaviour
    {
        private PlayerSystem _PlayerSystem;
        [FormerlySerializedAs("Damping")] [SerializeField]
        private float damping = 0.8f;
        [SerializeField]
        private float ManualSpeed = 2.0f;
        [SerializeField]
        private bool Manual = false;

        private bool Overridden => overriddenTarget != null;
        private float overriddenDamping = 0.2f;
        private Transform overriddenTarget;

        #region Properties

        /// <summary>
        /// An override target wins; otherwise this is null if the player system, subject or body is
        /// missing, and then Update and SnapToTarget leave the position unchanged.
        /// </summary>
        private Vector3? TargetPosition => overriddenTarget ?
            overriddenTarget.position : (Vector3?)_PlayerSystem?.CurrentPlayerSubject?.CurrentBody?.Position;

        /// <summary>
        /// ResetOverrideTarget keeps the last override damping, but it is no longer used once the
        /// target is cleared.
        /// </summary>
        private float Damping => !Overridden ? damping : overriddenDamping;

        #endregion
        
        public void SetupTracker(PlayerSystem playerSystem)
        {
            _PlayerSystem = playerSystem;
        }

        // Update is called once per frame
        void Update()
        {
            // Opposite keys cancel each other, and diagonal input is not normalized, so diagonal
            // speed is about 1.41 times ManualSpeed units per second.
            if (Manual)
            {
                //InputSystem
                Vector2 w = Vector2.zero;

                if (GetKey(Key.T))
                    w += Vector2.up;
                if (GetKey(Key.G))
                    w += Vector2.down;
                if (GetKey(Key.F))
                    w += Vector2.left;
                if (GetKey(Key.H))
                    w += Vector2.right;
                w *= ManualSpeed;
                transform.position += (Vector3)w * UnityEngine.Time.deltaTime;
                return;
            }

            if (TargetPosition is Vector3 target)
            {
                transform.position = ((Vector2)transform.position).UnscaledLerp(target, Damping);
            }
        }

        private bool GetKey(Key key)
        {
            return Keyboard.current[key].isPressed;
        }

        public void SnapToTarget()
        {
            if (TargetPosition is Vector3 target)
            {
                transform.position = target;
            }
        }

        /// <summary>
        /// The override lasts until ResetOverrideTarget; each call replaces both the target and its
        /// damping.
        /// </summary>
        public void SetOverrideTarget(Transform target, float damping = 0.2f)
        {
            overriddenTarget = target;
            overriddenDamping = damping;
        }

        public void ResetOverrideTarget()
        {
            overriddenTarget = null;
        }
    }
}
