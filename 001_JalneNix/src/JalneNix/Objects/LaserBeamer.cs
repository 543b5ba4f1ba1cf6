/*
 * Drives two ILaser lines from this object's position: a pointer that follows the current target,
 * and a damaging body whose placement depends on the mode. Callers set the target with SetTarget
 * and switch each line on or off with the start and stop methods. Update then places the lines
 * each frame.
 */
using JalneNix.Interaction;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix.Objects
{
    public class LaserBeamer : MonoBehaviour
    {


        [SerializeField]
        [TypeRestriction(typeof(ILaser))]
        private MonoBehaviour laserPointer;

        [SerializeField]
        [TypeRestriction(typeof(ILaser))]
        private MonoBehaviour laserBody;

        [SerializeField] private LaserBeamerModeType mode = LaserBeamerModeType.Release;

        private Vector2 currentTarget;

        private ILaser LaserPointer => laserPointer as ILaser;

        private ILaser LaserBody => laserBody as ILaser;

        public LaserBeamerModeType Mode
        {
            get => mode;
            set => mode = value;
        }

        private Vector2 BeamerPosition => transform.position;

        private Vector2 CurrentTarget
        {
            get => currentTarget;
            set => currentTarget = value;
        }

        private Vector2 FixedDirection { get; set; }

        public void SetTarget(Vector2 target)
        {
            CurrentTarget = target;
        }

        public void StartPointing()
        {
            LaserPointer.On();
        }

        public void StopPointing()
        {
            LaserPointer.Off();
        }

        /// <summary>
        /// FixedDirection is captured from the current target here, so SetTarget must be called
        /// first. In Release mode, the body is placed once at this point and Update never moves it
        /// again.
        /// </summary>
        public void StartBeam()
        {
            LaserBody.On();
            FixedDirection = CurrentTarget - BeamerPosition;
            if (mode == LaserBeamerModeType.Release)
            {
                SetBody(BeamerPosition, CurrentTarget);
            }
        }

        public void StopBeam()
        {
            LaserBody.Off();
        }


        private void Update()
        {
            SetPointer(BeamerPosition, CurrentTarget);
            // The pointer tracks the target in every mode. Continuous makes the body track the
            // target each frame. FixedDirection keeps the angle and length captured at StartBeam
            // but moves the body along with the beamer. Any value outside the three modes throws.
            switch (mode)
            {
                case LaserBeamerModeType.Continuous:
                    SetBody(BeamerPosition, CurrentTarget);
                    break;
                case LaserBeamerModeType.FixedDirection:
                    SetBody(BeamerPosition, BeamerPosition + FixedDirection);
                    break;
                case LaserBeamerModeType.Release:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The last endpoints are stored only so that OnDrawGizmos can show the pointer in orange
        /// and the body in red.
        /// </summary>
        private void SetPointer(Vector2 from, Vector2 to)
        {
            pointerFrom = from;
            pointerTo = to;
            LaserPointer.Set(from, to);
        }

        private void SetBody(Vector2 from, Vector2 to)
        {
            bodyFrom = from;
            bodyTo = to;
            LaserBody.Set(from, to);
        }

        private Vector2 pointerFrom;
        private Vector2 pointerTo;
        private Vector2 bodyFrom;
        private Vector2 bodyTo;

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 0.5f, 0.2f);
            Gizmos.DrawLine(pointerFrom, pointerTo);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(bodyFrom, bodyTo);
        }
    }
}
