/*
 * Offsets a RectTransform's anchored position from its first-seen origin by a vector blended from
 * inactiveSub to activeSub by the curve value.
 */
using UnityEngine;

namespace Skeu
{
    public class ShiftPosition : GeneralCurveAnimationModule
    {
        [SerializeField]
        Vector2 activeSub;

        [SerializeField]
        Vector2 inactiveSub;

        RectTransform rectTransform;
        Vector2 originPosition;

        void GetRectTransform()
        {
            if (!rectTransform)
            {
                if (transform is RectTransform rt)
                {
                    rectTransform = rt;
                    // The origin is captured once, on first use, so later offsets are relative to
                    // where the element sat at that moment.
                    originPosition = rt.anchoredPosition;
                }
            }
        }

        protected override void UpdateValue(float t)
        {
            if (!rectTransform)
                GetRectTransform();

            rectTransform.anchoredPosition = originPosition + Vector2.Lerp(inactiveSub, activeSub, t);
        }
    }
}
