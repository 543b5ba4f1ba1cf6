/*
 * Moves the switch body down by up to pushHeight according to a push rate in [0,1]. Each physics
 * step follows one of two paths. In the first, it follows a state applied by the logic graph at
 * pushSpeed per step. In the second, it sums the contact impulses, accelerates the rate downward
 * while their vertical sum is at or below -pushThreshold, and springs back otherwise when pushBack
 * is set. When the rate reaches the end opposite the current state, IsActive flips, which notifies
 * the graph.
 */
using UnityEngine;

namespace JalneNix.LogicGraphs
{
    /// <summary>
    /// 重量が一定以上かかったら作動するスイッチです。
    /// </summary>
    public class LGPushSwitch : LogicObject
    {
        [SerializeField]
        private Rigidbody2D switchBody;

        [SerializeField]
        private float pushHeight;
        
        [SerializeField]
        private bool pushBack = true;

        [SerializeField]
        private float pushSpeed = 10.0f;

        [SerializeField]
        private float pushAccelPositive = 90.0f;

        [SerializeField]
        private float pushAccelNegative = -20.0f;

        [SerializeField]
        private float pushThreshold = 0.1f;

        /// <summary>
        /// A reused buffer, so no array is allocated per step. At most 20 contacts are read; any
        /// others are not counted.
        /// </summary>
        private readonly ContactPoint2D[] contacts = new ContactPoint2D[20];

        private Vector2 DefaultPosition { get; set; }
        private Vector2 PushedPosition => DefaultPosition + Vector2.down * pushHeight;

        private float PushRate
        {
            get => pushRate;
            set => pushRate = Mathf.Clamp01(value);
        }
        
        private float pushRate;
        
        private Vector2 combinedForce;
        private bool pushControlled;
        private float pushVelocity;

        void Start()
        {
            // The rest position is captured once at Start, and the pushed position is always
            // measured from it.
            DefaultPosition = switchBody.position;
        }

        void Update()
        {
        }

        protected override void OnActiveStateAppliedByLogicGraph(bool value)
        {
            base.OnActiveStateAppliedByLogicGraph(value);
            // Hands the motion over to the graph-driven path in FixedUpdate until the rate reaches
            // the applied state.
            pushControlled = true;
        }

        private void FixedUpdate()
        {
            if (pushControlled)
            {
                // This step is not scaled by time. With the default pushSpeed of 10, the clamp
                // takes the rate to the end in a single step.
                PushRate += pushSpeed * (IsActive ? 1.0f : -1.0f);
                // Velocity is zeroed so that contact-driven motion starts again from rest once
                // graph control ends.
                if(Mathf.Approximately(PushRate, IsActive ? 1.0f : 0.0f))
                {
                    pushVelocity = 0.0f;
                    pushControlled = false;
                }
            }
            else
            {
                int count = switchBody.GetContacts(contacts);

                combinedForce = Vector2.zero;
                for (var i = 0; i < count; i++)
                {
                    var c = contacts[i];
                    var point = c.point;
                    // Each contact contributes its normal scaled by its normal impulse; only the y
                    // component of the sum is tested below.
                    var force = c.normal * c.normalImpulse;
                
                    combinedForce += force;
                }

                // At either end, velocity pushing further past the end is dropped. Without this, a
                // body resting on the pressed switch would build up velocity that must be undone
                // before it could rise.
                if (Mathf.Approximately(PushRate, 0.0f))
                {
                    pushVelocity = Mathf.Max(0.0f, pushVelocity);
                }

                if (Mathf.Approximately(PushRate, 1.0f))
                {
                    pushVelocity = Mathf.Min(0.0f, pushVelocity);
                }

                if (combinedForce.y <= -pushThreshold)
                {

                    // With the default value of 90 and a fixedDeltaTime of 0.02, velocity gains
                    // 1.8 per step. The rate therefore moves by 0.036 on the first step and by
                    // 0.072 on the second.
                    pushVelocity += pushAccelPositive * Time.fixedDeltaTime;
                }
                else if (pushBack)
                {
                    pushVelocity += pushAccelNegative * Time.fixedDeltaTime;
                }

                PushRate += pushVelocity * Time.fixedDeltaTime;

                // Gives hysteresis. An inactive switch activates only when fully pressed (rate 1),
                // and an active one deactivates only when fully released (rate 0).
                if (Mathf.Approximately(PushRate, !IsActive ? 1.0f : 0.0f))
                {
                    IsActive = !IsActive;
                }
            }

            switchBody.MovePosition(Vector2.Lerp(DefaultPosition, PushedPosition, PushRate));
        }

        /// <summary>
        /// Draws each contact's force as a line from its contact point. It also overwrites
        /// combinedForce, the same field FixedUpdate fills.
        /// </summary>
        private void OnDrawGizmos()
        {
            int count = switchBody.GetContacts(contacts);

            combinedForce = Vector2.zero;
            for (var i = 0; i < count; i++)
            {
                var c = contacts[i];
                var point = c.point;
                var force = c.normal * c.normalImpulse;
                
                Gizmos.DrawLine(point, point + force);
                combinedForce += force;
            }
        }

        /// <summary>
        /// Adds pushControlled below the IsActive line in the debug window.
        /// </summary>
        protected override void OnGUIWindow()
        {
            base.OnGUIWindow();
            GUILayout.Label($"pushControlled: {pushControlled}");
        }
    }
}
