/*
 * A circuit-driven platform that moves back and forth along one axis, between its start position
 * and a point length units away, pausing wait seconds at each end. Its phase clock advances only
 * while the circuit is active, so deactivation freezes the lift where it is. Activation also fades
 * in the renderer's emission colour. Each physics step, the computed position drives the
 * Rigidbody2D and is published through UpdatePosition.
 */
using UnityEngine;
using UniRx;
using Seldemex.Utilities;
using Skeu;
using JalneNix.Circuit;


namespace JalneNix.Objects
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Lift : CircuitActivatable, ILiftable
    {
        [SerializeField] Rigidbody2D _Rigidbody2D = default;
        public enum LiftDirectionType
        {
            Up, Right, Down, Left
        }
        [SerializeField] LiftDirectionType LiftDirection = default;
        [SerializeField] float duration = default;
        [SerializeField] float wait = default;
        [SerializeField] float length = default;
        [SerializeField] Renderer Renderer = default;
        [SerializeField] string EmissionColorKey = default;
        private float CurrentEmissionFade = 0f;
        private float TargetEmissionFade = 0f;
        public System.IObservable<Vector3> UpdatePosition => _UpdatePosition;
        Subject<Vector3> _UpdatePosition = new Subject<Vector3>();

        Vector2 origin;
        float TimeOffset;
        float time;

        Color EmissionTint;
        protected override void OnActivated() => TargetEmissionFade = 1f;
        protected override void OnDeactivated() => TargetEmissionFade = 0f;

        protected override void Start()
        {
            EmissionTint = Renderer.material.GetColor(EmissionColorKey);
            base.Start();
            // The start position is the near end of the travel; every computed position is an
            // offset from it.
            origin = transform.position;
        }
        protected void Update()
        {
            CurrentEmissionFade = Math.ScaledLerp(CurrentEmissionFade, TargetEmissionFade, 0.1f);
            var e = EmissionTint;
            e *= CurrentEmissionFade;    
            Renderer.material.SetColor(EmissionColorKey, e);;
        }

        private void FixedUpdate()
        {
            if (IsActive) time += Time.fixedDeltaTime;

            // C is one full cycle: two moves of duration each, plus two waits.
            float C = (duration + wait) * 2f;
            // The shift puts time zero inside the hold at the start end. With duration 2 and wait
            // 1, C is 6 and time 0 gives t 4, so the lift holds at v 0 until time 1. It then rises
            // until time 3 and holds at the far end until time 4. It is back at the start at time
            // 6.
            float t = (time + duration * 1.5f + wait) % C;

            //On start state, time are offset to 1.5 * duration
            if (t < duration * 0.5f) { }
            else if (t < duration * 0.5f + wait)
            {
                t = duration * 0.5f;
            }
            else if (t < duration * 1.5f + wait)
            {
                t -= wait;
            }
            else if (t < duration * 1.5f + wait * 2)
            {
                t = duration * 1.5f;
            }
            else
            {
                t -= wait * 2;
            }

            // The sine maps t to v in 0 to 1: t of 0.5 duration gives 1 (far end), and t of 1.5
            // duration gives 0 (start end).
            float v = (Mathf.Sin(t / (duration * 2) * Mathf.PI * 2)) * 0.5f + 0.5f;

            int dx = 0, dy = 0;
            switch (LiftDirection)
            {
                case LiftDirectionType.Up: dy = 1; break;
                case LiftDirectionType.Right: dx = 1; break;
                case LiftDirectionType.Down: dy = -1; break;
                case LiftDirectionType.Left: dx = -1; break;
            } 
            Vector2 pos = origin + new Vector2(v * length * dx, v * length * dy);
            // Velocity comes from the step to the new position, measured before the transform is
            // moved.
            _Rigidbody2D.velocity = (pos - new Vector2(transform.position.x, transform.position.y)) / Time.fixedDeltaTime;
            transform.position = new Vector2(pos.x, transform.position.y);
            _Rigidbody2D.MovePosition(pos);
            _UpdatePosition.OnNext(new Vector2(pos.x, transform.position.y));
        }

        private void OnDrawGizmos()
        {
            int dx = 0, dy = 0;
            switch (LiftDirection)
            {
                case LiftDirectionType.Up: dy = 1; break;
                case LiftDirectionType.Right: dx = 1; break;
                case LiftDirectionType.Down: dy = -1; break;
                case LiftDirectionType.Left: dx = -1; break;
            } 
            // Drawn from the current transform, so in play mode the line starts at the lift's
            // present position rather than at its origin.
            Vector2 pos = (Vector2)transform.position + new Vector2(length * dx, length * dy);
            Gizmos.DrawLine(transform.position, pos);
        }
    }
}
