/*
 * Animates a single HP tip. Fill drains or refills the tip image with a color change, using its
 * own cancellation source. ShowAsync draws the line and then blinks the graphics. HideAsync fades
 * the graphics and then retracts the line, using the caller's token. The fade field holds the
 * alpha last set, so a hide starts from the current alpha.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIStatusStickerHpTip : MonoBehaviour
    {
        [SerializeField] private Image tipImage;
        [SerializeField] private Image line;
        [SerializeField] private Graphic[] fadeTarget;

        [SerializeField] private Color filledColor;
        [SerializeField] private Color damagedColor;

        private float fade = 1f;

        private CancellationTokenSource cancelFill;

        public void SetFilledState(bool filled)
        {
            Fill(filled).Forget();
        }

        private async UniTaskVoid Fill(bool filled)
        {
            cancelFill?.Cancel();
            cancelFill = new CancellationTokenSource();
            var ct = cancelFill.Token;

            var tc = filled ? filledColor : damagedColor;
            // The color changes at once, but the image keeps its current alpha so that a faded tip
            // stays faded.
            tc.a = tipImage.color.a;
            tipImage.color = tc;


            var delay = 0.2f;
            var tipFillDuration = 1f;

            var target = filled ? 1f : 0f;

            // If the fill is already at the target, it is set exactly and the method returns. A
            // fill that was running has still been cancelled above.
            if (Mathf.Approximately(target, tipImage.fillAmount))
            {
                tipImage.fillAmount = target;
                return;
            }

            if (!filled)
            {
                // Damage waits 0.2 seconds of real time before draining. A refill starts straight
                // away.
                await UniTask.Delay(TimeSpan.FromSeconds(delay), DelayType.Realtime, cancellationToken: ct);
            }

            var from = tipImage.fillAmount;

            for (var time = 0f; time < tipFillDuration; time += Time.unscaledDeltaTime)
            {
                var t = time / tipFillDuration;
                // An ease-out curve over one unscaled second. Draining from 1, at t = 0.2 t2 is
                // about 0.71, so the fill is already near 0.29.
                var t2 = 1 - Mathf.Pow(1 - t, 5.5f);

                tipImage.fillAmount = Mathf.Lerp(from, target, t2);

                await UniTask.Yield(ct);
            }

            tipImage.fillAmount = target;
        }

        private void OnDestroy()
        {
            cancelFill?.Cancel();
        }

        public async UniTask ShowAsync(float interval, float fadeDelay, CancellationToken ct)
        {
            // The line fills at a steady rate over interval seconds. With an interval of 0 the
            // loop is skipped and the line is set full.
            for (var t_line = 0f; t_line < interval; t_line += Time.unscaledDeltaTime)
            {
                var rate = t_line / interval;

                line.fillAmount = rate;
                await UniTask.Yield(ct);
            }

            line.fillAmount = 1f;

            await UniTask.Delay(TimeSpan.FromSeconds(fadeDelay), DelayType.Realtime, cancellationToken: ct);

            // Each blink is two frames off and two frames on. Three blinks take twelve frames and
            // end at full alpha.
            var nBlink = 3;
            for (var i = 0; i < nBlink; i++)
            {
                SetFade(0f);
                await UniTask.Yield(ct);
                await UniTask.Yield(ct);
                SetFade(1f);
                await UniTask.Yield(ct);
                await UniTask.Yield(ct);
            }
        }

        public async UniTask HideAsync(CancellationToken ct)
        {
            await HideAsync(0.5f, ct);
        }

        public async UniTask HideAsync(float duration, CancellationToken ct)
        {
            // The steps run one after the other: 0.2 seconds of graphic fade, then 0.5 seconds of
            // line retraction, about 0.7 seconds in all.
            await HideGraphicsAsync(0.2f, ct);
            await HideLineAsync(0.5f, ct);
        }

        private async UniTask HideLineAsync(float duration, CancellationToken ct)
        {
            var time = 0f;
            while (time < duration)
            {
                var t = time / duration;

                line.fillAmount = 1f - t;

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                time += Time.unscaledDeltaTime;
            }

            line.fillAmount = 0f;
        }

        private async UniTask HideGraphicsAsync(float duration, CancellationToken ct)
        {
            var time = 0f;

            // The fade starts from the alpha last set through SetFade, so a tip that is partly
            // faded does not jump back to opaque.
            var from = fade;
            var to = 0f;

            while (time < duration)
            {
                var t = time / duration;

                SetFade(Mathf.Lerp(from, to, t));

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                time += Time.unscaledDeltaTime;
            }

            SetFade(0f);
        }

        private void SetFade(float a)
        {
            // The alpha is recorded so that HideGraphicsAsync can start from it.
            fade = a;
            foreach (var g in fadeTarget)
            {
                var c = g.color;
                c.a = a;
                g.color = c;
            }
        }
    }
}
