/*
 * Fades a UI graphic's alpha in or out over time while keeping the color it had at Start. FadeIn
 * and FadeOut each replace the running animation with an Rx stream that turns accumulated frame
 * time into a 0 to 1 fraction. ShowWithFade chains a fade-in, a hold and a fade-out in a
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

namespace JalneNix.UI
{
    public class FadeImage : MonoBehaviour
    {
        [SerializeField]
        private float DefaultDuration = 0.2f;
        [SerializeField]
        private UnityEngine.UI.Graphic TargetGraphic = default;

        private IDisposable CurrentAnimation = default;
        private Color DefaultColor = default;

        // Start is called before the first frame update
        private void Start()
        {
            if (!TargetGraphic)
            {
                TargetGraphic = GetComponent<UnityEngine.UI.Graphic>();
            }
            // The color is captured once; every later fade uses these RGB values.
            DefaultColor = TargetGraphic.color;
        }

        private void SetFade(float r)
        {
            var color = DefaultColor;
            color.a = r;
            TargetGraphic.color = color;
        }

        /// <summary>
        /// Fade in/outを指定した時間で設定する 合計時間
        /// </summary>
        public void ShowWithFade(float duration)
        {
            StartCoroutine(InternalShowWithFade(duration));
        }
        /// <summary>
        /// The hold is the total minus both fades: a total of 1 second with the default 0.2 gives
        /// 0.2 in, 0.6 held and 0.2 out.
        /// </summary>
        IEnumerator InternalShowWithFade(float duration)
        {
            //フェードイン
            FadeIn(DefaultDuration);
            //フェードイン完了を待つ
            yield return new WaitForSeconds(DefaultDuration);

            //表示する時間。全体時間からフェードイン/Outを引く
            yield return new WaitForSeconds(duration - (DefaultDuration * 2));
            //フェードアウト
            FadeOut(DefaultDuration);
            yield return new WaitForSeconds(DefaultDuration);
        }

        public void FadeIn(float duration)
        {
            CancelCurrentAnimation();
            // Scan sums Time.deltaTime into elapsed seconds, so with duration 0.2 the alpha is 0.5
            // after 0.1 seconds. Once elapsed reaches duration, the stream completes and the alpha
            // is set to exactly 1.
            CurrentAnimation = Observable.EveryUpdate().Select(_ => Time.deltaTime).Scan((sum, delta) => sum += delta).TakeWhile(x => x < duration).Select(x => x / duration)
                .Subscribe(
                    x => SetFade(x),
                    () => SetFade(1)
                );
        }
        public void FadeOut(float duration)
        {
            // Disposing the previous subscription stops it without running its completion handler,
            // so an interrupted fade does not jump to its end value.
            CancelCurrentAnimation();
            CurrentAnimation = Observable.EveryUpdate().Select(_ => Time.deltaTime).Scan((sum, delta) => sum += delta).TakeWhile(x => x < duration).Select(x => x / duration)
                .Subscribe(
                    x => SetFade((x * -1) + 1),
                    () => SetFade(0)
                );
        }

        void CancelCurrentAnimation()
        {
            CurrentAnimation?.Dispose();
        }
    }
}
