/*
 * Fades a set of UI graphics in or out over real time, ignoring time scale. Start records each
 * target's colour and makes it transparent. Show or Hide sets the direction and start time and
 * returns a stream that completes when the fade reaches its end. Update drives the alpha every
 * frame.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.EventSystem
{
    public class Fade : MonoBehaviour
    {
        [SerializeField] Graphic[] Target;
        float Duration = 0.2f;
        /// <summary>
        /// MaxValue keeps UpdateFade idle until Show or Hide sets a real start time.
        /// </summary>
        float FadeStartTime = float.MaxValue;
        bool In = true;
        Color[] DefaultColor;

        /// <summary>
        /// Inactive targets are activated so they can be faded; fading to zero at the end leaves
        /// every target fully transparent.
        /// </summary>
        void Start()
        {
            DefaultColor = new Color[Target.Length];
            for (int i = 0; i < Target.Length; i++)
            {
                if (Target[i])
                {
                    if (!Target[i].gameObject.activeSelf)
                    {
                        Target[i].gameObject.SetActive(true);
                    }
                    DefaultColor[i] = Target[i].color;
                }
            }

            SetFade(0);
        }

        void Update()
        {
            UpdateFade();
        }

        void UpdateFade()
        {
            if (Time.unscaledTime >= FadeStartTime && ReturnStream != null)
            {
                // Progress runs from 0 to 1. For example, with Duration 0.2 and 0.05 s elapsed, t
                // is 0.25, giving an alpha factor of 0.25 when showing and 0.75 when hiding.
                float t = ((Time.unscaledTime - FadeStartTime) / Duration);
                if (t >= 1.0f)
                {
                    t = 1.0f;
                    if (ReturnStream != null)
                    {
                        ReturnStream.OnCompleted();
                    }
                }

                if (In)
                {
                    SetFade(t);
                }
                else
                {
                    SetFade(t * -1 + 1);
                }
            }
        }

        UniRx.Subject<Unit> ReturnStream;
        public IObservable<Unit> Show(float duration)
        {
            // An unfinished earlier fade's stream completes here, so whoever awaits it is released
            // when that fade is interrupted.
            if (ReturnStream != null)
            {
                ReturnStream.OnCompleted();
                ReturnStream = null;
            }
            ReturnStream = new UniRx.Subject<Unit>();
            In = true;
            Duration = duration;
            FadeStartTime = Time.unscaledTime;
            return ReturnStream;
        }

        public IObservable<Unit> Hide(float duration)
        {
            if (ReturnStream != null)
            {
                ReturnStream.OnCompleted();
                ReturnStream = null;
            }
            ReturnStream = new UniRx.Subject<Unit>();
            In = false;
            Duration = duration;
            FadeStartTime = Time.unscaledTime;
            return ReturnStream;
        }

        void SetFade(float t)
        {
            for (int i = 0; i < Target.Length; i++)
            {
                if (Target[i])
                {
                    var c = DefaultColor[i];
                    // Scales the recorded alpha rather than the current one, so repeated frames
                    // don't compound.
                    c.a = c.a * t;
                    Target[i].color = c;
                }
            }
        }
    }
}
