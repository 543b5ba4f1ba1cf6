/*
 * Animates letterbox bar UI objects in or out and reports the end of each animation through a
 * stream. Start caches every bar's RectTransform and Image and gives each bar the shared
 * DefaultHeight as its full height, so Start must run before Show or Hide. Show and Hide follow
 * the same sequence. Each one stops the running animation, completes and replaces the returned
 * Subject, and resets the bars to full alpha and height. It then either switches instantly, fades
 * alpha, or scales height over the duration in unscaled time, completing the Subject when the end
 * value is reached.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.EventSystem
{
    public class Letterbox : MonoBehaviour
    {
        /// <summary>
        /// One Subject per transition. Starting a new transition completes the old one, so anyone
        /// waiting on an interrupted animation still gets completion.
        /// </summary>
        private Subject<Unit> ReturnStream = new Subject<Unit>();

        [SerializeField] GameObject[] Bars;
        [SerializeField] float DefaultHeight;

        private RectTransform[] BarRectTransform;
        private Image[] BarImage;
        private float[] BarDefaultHeight;

        /// <summary>
        /// The per-frame subscription of the running Fade or Grow animation. Disposing it stops the
        /// animation where it is.
        /// </summary>
        private IDisposable CurrentAnimation;
        /// <summary>
        /// Measured with Time.unscaledTime, so the bars animate even when Time.timeScale is 0.
        /// </summary>
        private float AnimationStartTime;

        public enum LetterboxTransition
        {
            Switch,
            Fade,
            Grow
        }

        // Start is called before the first frame update
        void Start()
        {
            BarRectTransform = new RectTransform[Bars.Length];
            BarImage = new Image[Bars.Length];
            BarDefaultHeight = new float[Bars.Length];

            for (int i = 0; i < Bars.Length; i++)
            {
                BarRectTransform[i] = Bars[i].GetComponent<RectTransform>();
                BarImage[i] = Bars[i].GetComponent<Image>();
                // A bar's full height comes from DefaultHeight, not from its size in the scene.
                BarDefaultHeight[i] = DefaultHeight;
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public IObservable<Unit> Show(LetterboxTransition transition, float duration)
        {
            {
                if (CurrentAnimation != null)
                {
                    CurrentAnimation.Dispose();
                }
                ReturnStream?.OnCompleted();
                ReturnStream = new Subject<Unit>();
                AnimationStartTime = Time.unscaledTime;

                // ResetBars leaves every bar opaque and full height, so each case below only sets
                // the one property it animates.
                ResetBars();

                switch (transition)
                {
                    case LetterboxTransition.Switch:
                        foreach (var image in BarImage)
                        {
                            image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
                        }
                        // Switch completes at the end of the next frame rather than immediately,
                        // so a caller subscribing after Show returns still sees completion.
                        Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(
                            _ => { ReturnStream?.OnCompleted(); });
                        break;

                    case LetterboxTransition.Fade:
                        foreach (var image in BarImage)
                        {
                            image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
                        }
                        CurrentAnimation = Observable.EveryUpdate().Subscribe(_ =>
                        {
                            // Example: with duration 0.5, after 0.25 s the rate is 0.5 and the
                            // alpha is 0.5. From 0.5 s onward the rate clamps to 1 and the Subject
                            // completes.
                            float rate = Mathf.Clamp01((Time.unscaledTime - AnimationStartTime) / duration);
                            foreach (var image in BarImage)
                            {
                                image.color = new Color(image.color.r, image.color.g, image.color.b, rate);
                            }

                            if (Mathf.Approximately(rate, 1))
                            {
                                ReturnStream?.OnCompleted();
                            }
                        });
                        break;

                    case LetterboxTransition.Grow:
                        foreach (var rect in BarRectTransform)
                        {
                            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 0);
                        }
                        CurrentAnimation = Observable.EveryUpdate().Subscribe(_ =>
                        {
                            float rate = Mathf.Clamp01((Time.unscaledTime - AnimationStartTime) / duration);
                            int index = 0;
                            foreach (var rect in BarRectTransform)
                            {
                                // Heights grow from 0 toward the full height. With DefaultHeight
                                // 100 and a rate of 0.3, each bar is 30 tall.
                                rect.sizeDelta = new Vector2(rect.sizeDelta.x, BarDefaultHeight[index] * rate);
                                index++;
                            }

                            if (Mathf.Approximately(rate, 1))
                            {
                                ReturnStream?.OnCompleted();
                            }
                        });
                        break;
                }

                // AddTo ties the subscription to this component, so it is disposed when the
                // GameObject is destroyed.
                CurrentAnimation?.AddTo(this);

                return ReturnStream;
            }
        }

        public IObservable<Unit> Hide(LetterboxTransition transition, float duration)
        {
            if (CurrentAnimation != null)
            {
                CurrentAnimation.Dispose();
            }
            ReturnStream?.OnCompleted();
            ReturnStream = new Subject<Unit>();
            AnimationStartTime = Time.unscaledTime;

            ResetBars();

            switch (transition)
            {
                case LetterboxTransition.Switch:
                    foreach (var image in BarImage)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
                    }
                    Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(
                        _ => { ReturnStream?.OnCompleted(); });
                    break;

                case LetterboxTransition.Fade:
                    foreach (var image in BarImage)
                    {
                        image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
                    }
                    CurrentAnimation = Observable.EveryUpdate().Subscribe(_ =>
                    {
                        // Hide mirrors Show with rate = 1 − progress, so alpha or height falls
                        // from full to 0. Completion fires at 0. With duration 2, after 0.5 s the
                        // rate is 0.75.
                        float rate = 1 - Mathf.Clamp01((Time.unscaledTime - AnimationStartTime) / duration);
                        foreach (var image in BarImage)
                        {
                            image.color = new Color(image.color.r, image.color.g, image.color.b, rate);
                        }

                        if (Mathf.Approximately(rate, 0))
                        {
                            ReturnStream?.OnCompleted();
                        }
                    });
                    break;

                case LetterboxTransition.Grow:
                    // The update lambda captures index and resets it to 0 each frame before
                    // walking the bars.
                    int index = 0;
                    foreach (var rect in BarRectTransform)
                    {
                        rect.sizeDelta = new Vector2(rect.sizeDelta.x, BarDefaultHeight[index]);
                        index++;
                    }
                    CurrentAnimation = Observable.EveryUpdate().Subscribe(_ =>
                    {
                        float rate = 1 - Mathf.Clamp01((Time.unscaledTime - AnimationStartTime) / duration);
                        index = 0;
                        foreach (var rect in BarRectTransform)
                        {
                            rect.sizeDelta = new Vector2(rect.sizeDelta.x, BarDefaultHeight[index] * rate);
                            index++;
                        }

                        if (Mathf.Approximately(rate, 0))
                        {
                            ReturnStream?.OnCompleted();
                        }
                    });
                    break;
            }

            CurrentAnimation?.AddTo(this);

            return ReturnStream;
        }

        /// <summary>
        /// Puts every bar back at full alpha and full height. This gives each transition the same
        /// starting point even after an animation was cut off mid-way.
        /// </summary>
        private void ResetBars()
        {
            foreach (var image in BarImage)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
            }
            int index = 0;
            foreach (var rect in BarRectTransform)
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, BarDefaultHeight[index]);
                index++;
            }
        }
    }
}
