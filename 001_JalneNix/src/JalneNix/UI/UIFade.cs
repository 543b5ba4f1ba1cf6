/*
 * Fades a set of graphics together by scaling each one's base alpha by a shared fade level from 0
 * to 1. FadeIn and FadeOut step that level each frame toward 1 or 0, cancelling any fade still
 * running, and SetFadeImmediately jumps straight to a level. Every change goes through ApplyFade,
 * and because the level starts at 0, the graphics are hidden from Start until faded in.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIFade : MonoBehaviour
    {
        [SerializeField] private Graphic[] targetGraphics;

        private float[] defaultAlpha;

        private float currentFade;

        private CancellationTokenSource cancelCurrentTask;

        private void Start()
        {
            ApplyFade();
        }

        private void PrepareDefaultAlpha()
        {
            if (defaultAlpha == null)
            {
                // Captured once, the first time a fade is applied; a graphic whose alpha is 0 at
                // that moment counts as fully opaque so it can still be faded in.
                defaultAlpha = targetGraphics.Select(g => g.color.a != 0f ? g.color.a : 1f).ToArray();
            }
        }

        public async UniTask FadeIn(float speed = 2f, UpdateMode updateMode = UpdateMode.Scaled)
        {
            await Fade(1f, speed, updateMode);
        }

        public async UniTask FadeOut(float speed = 2f, UpdateMode updateMode = UpdateMode.Scaled)
        {
            await Fade(0f, speed, updateMode);
        }

        public void SetFadeImmediately(float fade)
        {
            // Does not cancel a running fade, which carries on from this value on its next frame.
            currentFade = fade;
            ApplyFade();
        }

        private async UniTask Fade(float target, float speed, UpdateMode updateMode)
        {
            //すでに進行中のものがあれば、中断する
            cancelCurrentTask?.Cancel();
            cancelCurrentTask = new CancellationTokenSource();

            await InternalFade(target, speed, updateMode, cancelCurrentTask.Token);
        }

        private async UniTask InternalFade(float target, float speed, UpdateMode updateMode, CancellationToken ct)
        {
            while (true)
            {
                // Example: speed 2 and a 0.016 s frame step the level by 0.032, so a full fade
                // takes about half a second; the last step snaps to the target so it is never
                // overshot.
                float deltaFade = speed * UpdateModeUtility.GetDeltaTime(updateMode);
                float diff = target - currentFade;
                if (diff == 0f) break;
                if (Math.Abs(diff) <= deltaFade)
                {
                    currentFade = target;
                    ApplyFade();
                    break;
                }

                if (diff > 0f)
                {
                    currentFade += deltaFade;
                }
                else
                {
                    currentFade -= deltaFade;
                }
                
                ApplyFade();
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

        }

        private void ApplyFade()
        {
            PrepareDefaultAlpha();
            for (int i = 0; i < targetGraphics.Length; i++)
            {
                var color = targetGraphics[i].color;
                color.a = defaultAlpha[i] * currentFade;
                targetGraphics[i].color = color;
            }
        }
    }
}
