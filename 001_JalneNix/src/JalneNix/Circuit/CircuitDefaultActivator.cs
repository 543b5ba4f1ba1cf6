/*
 * Drives a set of CircuitActivatable targets from one boolean. When IsActive changes, this
 * activator is registered on or removed from every non-null target, and an emissive indicator
 * fades between its starting colour and activeColor. Values set before Initialize are stored and
 * replayed when Initialize runs. In the editor, gizmo arrows point from this object to each
 * target.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalneNix.Circuit
{
    /// <summary>
    /// Handles ON/OFF state.
    /// </summary>
    public class CircuitDefaultActivator : MonoBehaviour, ICircuitActivator, IInitializable
    {
        [SerializeField]
        [FormerlySerializedAs("_Targets")]
        private CircuitActivatable[] targets;
        
        public IEnumerable<CircuitActivatable> Targets => targets;

        [SerializeField]
        [FormerlySerializedAs("_Indicator")]
        private Renderer indicator;

        /// <summary>
        /// Passed to ScaledLerp as the interpolation factor after multiplying by frame time and
        /// clamping to 0..1; at 3 and 60 fps that is 0.05 per frame.
        /// </summary>
        [SerializeField]
        private float indicatorSpeed = 3f;

        /// <summary>
        /// When set, the stored state is the opposite of the value assigned to IsActive, and the
        /// indicator colours for on and off swap.
        /// </summary>
        [SerializeField]
        private bool invert;

        [SerializeField]
        [FormerlySerializedAs("_ActiveColor")]
        [ColorUsage(true, true)]
        private Color activeColor;

        /// <summary>
        /// Colour the indicator is fading toward.
        /// </summary>
        private Color targetColor;
        /// <summary>
        /// Colour currently shown, advanced each frame in Update.
        /// </summary>
        private Color tempColor;
        /// <summary>
        /// Emission colour read from the material at Initialize, used as the off colour.
        /// </summary>
        private Color defaultColor;

        private static readonly string TintPropertyName = "_EmissionColor";

        /// <summary>
        /// Indicator work is skipped when no Renderer or material is assigned.
        /// </summary>
        private bool CanDoIndication => indicator && indicator.material;

        private bool isActive;
        private bool isActiveBeforeInitialization;
        private bool isInitialized = false;
        public bool IsActive
        {
            get
            {
                // Before Initialize, reads and writes go to a separate stored value without
                // touching targets or applying invert.
                if (!isInitialized) return isActiveBeforeInitialization;
                return isActive;
            }
            set
            {
                if (!isInitialized)
                {
                    isActiveBeforeInitialization = value;
                    return;
                }
                
                // Inversion happens before the change check. With invert, Initialize replaying a
                // stored false turns that into true and activates all targets at once.
                if (invert) value = !value;
                
                if (isActive != value)
                {
                    if (!isActive && value)
                    {
                        ActivateAllActivatables();
                    }
                    else if (isActive && !value)
                    {
                        DeactivateAllActivatables();
                    }
                }

                isActive = value;
            }
        }

        void ActivateAllActivatables()
        {
            foreach (var target in targets)
            {
                if (target)
                    target.Activate(this);
            }

            if (CanDoIndication)
            {
                if (!invert)
                {
                    targetColor = activeColor;
                }
                else
                {
                    targetColor = defaultColor;
                }
            }
        }

        void DeactivateAllActivatables()
        {
            foreach (var target in targets)
            {
                if (target)
                    target.Deactivate(this);
            }

            if (CanDoIndication)
            {
                if (!invert)
                {
                    targetColor = defaultColor;
                }
                else
                {
                    targetColor = activeColor;
                }
            }
        }

        private void Reset()
        {
            indicator = GetComponent<Renderer>();
        }

        private void Update()
        {
            if (CanDoIndication)
            {
                tempColor = Seldemex.Utilities.Math.ScaledLerp(tempColor, targetColor,
                    Mathf.Clamp01(indicatorSpeed * Time.deltaTime));
                // The material is written only while the shown colour still differs from the goal.
                if (tempColor != targetColor)
                {
                    indicator.material.SetColor(TintPropertyName, tempColor);
                }
            }
        }

        public virtual UniTask Initialize()
        {
            if (indicator)
            {
                // Reading Renderer.material gives this renderer its own material instance, so the
                // fade does not alter a shared material.
                this.defaultColor = this.indicator.material.GetColor(TintPropertyName);
                this.tempColor = this.defaultColor;
                this.targetColor = this.defaultColor;
            }

            this.isInitialized = true;
            // Replays the stored state through the setter now that isInitialized is true, so
            // targets and the indicator catch up.
            this.IsActive = this.isActiveBeforeInitialization;
            return UniTask.CompletedTask;
        }

        protected virtual void OnDrawGizmos()
        {
            Gizmos.color = new Color(1f, 0.7f, 0.2f);

            foreach (var target in targets)
            {
                if (target)
                {
                    var t = transform.position;
                    var tt = target.transform.position;

                    var r = tt - t;

                    // Midpoint for the arrowhead. Converting to Vector2 drops Z, so the gizmo is
                    // drawn on the XY plane.
                    var mid = Vector2.Lerp(t, tt, 0.5f);

                    var ang = Mathf.Atan2(r.y, r.x);

                    var arrowSize = 0.2f;

                    Gizmos.DrawLine(t, tt);
                    // The two strokes leave the midpoint at plus and minus 0.375 of a turn (135°)
                    // from the line direction, forming an arrowhead that points toward the target.
                    Gizmos.DrawLine(mid,
                        mid + new Vector2(arrowSize * Mathf.Cos(ang + Mathf.PI * 2f * 0.375f),
                            arrowSize * Mathf.Sin(ang + Mathf.PI * 2f * 0.375f)));
                    Gizmos.DrawLine(mid,
                        mid + new Vector2(arrowSize * Mathf.Cos(ang - Mathf.PI * 2f * 0.375f),
                            arrowSize * Mathf.Sin(ang - Mathf.PI * 2f * 0.375f)));
                }
            }
        }
    }
}
