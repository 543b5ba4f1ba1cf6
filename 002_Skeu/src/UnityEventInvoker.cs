/*
 * Forwards each curve value to a serialized float UnityEvent, so listeners set in the Inspector
 * can follow the animation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Skeu
{
    public class FadeUnityEvent : GeneralCurveAnimationModule
    {
        [SerializeField]
        FadeUnityEventOnValueChanged onValueChanged;

        protected override void UpdateValue(float t)
        {
            onValueChanged.Invoke(t);
        }
    }

    [Serializable]
    public class FadeUnityEventOnValueChanged : UnityEvent<float>
    {
    }
}
