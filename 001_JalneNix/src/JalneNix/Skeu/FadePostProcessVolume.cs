/*
 * Drives a post-process volume's weight with a curve animation's value t; Reset fills an empty
 * target from the same object.
 */
using Skeu;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace JalneNix.Skeu
{
    public class FadePostProcessVolume : GeneralCurveAnimationModule
    {
        [SerializeField] 
        private PostProcessVolume target;

        protected override void Reset()
        {
            base.Reset();
            if (!target) target = GetComponent<PostProcessVolume>();
        }

        protected override void UpdateValue(float t)
        {
            target.weight = t;
        }
    }
}
