/*
 * Drives a UI Graphic's colour from the curve value that GeneralCurveAnimationModule supplies,
 * blending inactiveColor toward activeColor. The rgb and alpha flags choose which channels follow
 * the blend.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Skeu
{
    public class FadeGraphic : GeneralCurveAnimationModule
    {
        [SerializeField]
        UnityEngine.UI.Graphic target;

        [FormerlySerializedAs("alphaOnly")]
        [SerializeField]
        bool alpha = true;

        [SerializeField]
        bool rgb = false;

        [SerializeField]
        Color activeColor = Color.white;

        [SerializeField]
        Color inactiveColor = Color.clear;

        protected override void UpdateValue(float t)
        {
            // Starting from the live colour leaves unselected channels as they are. With both
            // flags off, the colour is written back unchanged.
            var currentColor = target.color;
            var currentA = currentColor.a;

            if (rgb)
            {
                currentColor = Color.Lerp(inactiveColor, activeColor, t);
                currentColor.a = currentA;
            }

            if (alpha)
            {
                var tmp = Color.Lerp(inactiveColor, activeColor, t);
                currentColor.a = tmp.a;
            }

            target.color = currentColor;
        }

        protected override void Reset()
        {
            base.Reset();
            target = GetComponent<UnityEngine.UI.Graphic>();
        }
    }
}
