/*
 * Shows an area's name and caption as a timed on-screen banner whenever the primary area becomes
 * ready. Initialize waits for MainSystem to exist and reach Initialized, shows the current primary
 * area if it is already ready, then subscribes to later ready events. Every request goes through
 * SetArea, which cancels the previous request's token. InternalShowArea then waits on the shared
 * isTaskRunning flag, so only one sequence drives the texts at a time. Each sequence waits delay
 * seconds, fades the name and then the caption in, holds for duration seconds and fades both out
 * together.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UniRx;

namespace JalneNix.UI
{
    public class AreaName : MonoBehaviour
    {
        [SerializeField]
        private float delay = 3.0f;
        [SerializeField]
        private float duration = 4.0f;

        [SerializeField]
        private Text areaNameText;
        [SerializeField]
        private Text areaNameCaptionText;

        [SerializeField] private UpdateMode updateMode;

        private CancellationTokenSource cancelShowArea = null;

        private bool isTaskRunning = false;

        /// <summary>
        /// A non-default update mode selects unscaled time, so the banner timing keeps running
        /// while Time.timeScale is zero.
        /// </summary>
        private DelayType DelayType => updateMode != default(UpdateMode)
            ? DelayType.UnscaledDeltaTime
            : DelayType.DeltaTime;

        private void Start()
        {
            Initialize(this.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTaskVoid Initialize(CancellationToken ct)
        {
            //エリア情報の更新
            await UniTask.WaitUntil(() => MainSystem.Instance, PlayerLoopTiming.Update, ct);
            if (MainSystem.Instance.Status.Value != MainSystemStatus.Initialized)
            {
                await MainSystem.Instance.Status.Where(s => s == MainSystemStatus.Initialized).ToUniTask(true, ct);
            }

            var areaSystem = SubsystemManager.GetSystem<AreaSystem>();

            // Handles a primary area that was already ready before the subscription below is made;
            // an area without an initializer shows nothing.
            if (areaSystem.Primary != null
                && areaSystem.Primary.CurrentState == AreaSystem.AreaState.Ready
                && areaSystem.Primary.Initializer
                )
            {
                var initializer = areaSystem.Primary.Initializer;

                SetArea(initializer.AreaName,initializer.AreaNameCaption).Forget();
            }

            areaSystem.OnPrimaryAreaReady.Subscribe(e =>
            {
                var initializer = e.Initializer;
                if (initializer) SetArea(initializer.AreaName,initializer.AreaNameCaption).Forget();
            }).AddTo(this);
        }

        public async UniTaskVoid SetArea(string name, string caption)
        {
            // Cancelling the old token aborts a sequence that is still waiting for the flag or in
            // its first delay. A sequence in its hold skips straight to fading out, and this call
            // waits for that fade-out to finish.
            cancelShowArea?.Cancel();
            cancelShowArea = new CancellationTokenSource();
            await InternalShowArea(name, caption, cancelShowArea.Token);
        }

        private async UniTask InternalShowArea(string name, string caption, CancellationToken ct)
        {
            // This loop polls once per Update frame until the running sequence clears the flag;
            // cancelling ct ends the wait by throwing.
            while (isTaskRunning)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

            isTaskRunning = true;   //タスクが実行中であることを明示

            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(delay), DelayType, cancellationToken: ct);

                areaNameText.text = name;                
                areaNameCaptionText.text = caption;

                await Fade(areaNameText, 1, 2f);
                await Fade(areaNameCaptionText, 1, 0.5f);
                
                // Cancellation is suppressed here, so a newer request ends the hold early instead
                // of aborting and leaving the texts visible.
                await UniTask.Delay(TimeSpan.FromSeconds(duration), DelayType, cancellationToken: ct)
                    .SuppressCancellationThrow();


                var z = Fade(areaNameText, 0, 1f);
                var n = Fade(areaNameCaptionText, 0, 1f);

                await UniTask.WhenAll(z, n);
            }
            finally
            {
                // The flag is cleared on every exit, including cancellation in the first delay;
                // otherwise every later request would wait in the loop above forever.
                isTaskRunning = false;  //タスクが完了したことを明示
            }
        }

        private async UniTask Fade(Graphic target, float targetAlpha, float duration)
        {
            float initial = target.color.a;
            // Speed is distance over duration: going from 0 to 1 over 2 seconds gives 0.5 per
            // second. Reaching or passing the target ends the loop, and the block below then sets
            // the alpha exactly to the target.
            float speed = Mathf.Abs(targetAlpha - initial) / duration;

            float a = initial;
            while (true)
            {
                if (targetAlpha > initial)
                {
                    a += speed * UpdateModeUtility.GetDeltaTime(updateMode);
                    if (a >= targetAlpha) break;
                }
                else
                {
                    a -= speed * UpdateModeUtility.GetDeltaTime(updateMode);
                    if (a <= targetAlpha) break;
                }

                Color color = target.color;
                color.a = a;
                target.color = color;

                await UniTask.Yield();
            }
            {
                Color color = target.color;
                color.a = targetAlpha;
                target.color = color;
            }
        }

        public void Play(string name, string caption)
        {
            SetArea(name, caption).Forget();
        }
    }
}
