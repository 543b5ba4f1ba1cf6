/*
 * Shows dialog messages in a UI Text label. Each message first fades out the previous text, then
 * reveals the new text a little at a time through RichTextScroller. Unless auto mode is on, it
 * then waits for the accel or skip action while a scroll icon is shown. Open, Close and
 * ShowMessage each go through TakeCancellation, which cancels whatever fade or scroll is running
 * and hands out a fresh token, so only the latest call drives the label. The completion callbacks
 * run from finally blocks, so they fire even when a newer call cancels the operation. All timing
 * uses unscaled delta time, so setting timeScale to zero does not stall the dialog.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace Ixrolor.Dialog
{
    public class SimpleTextDialogProvider : DialogProviderBase
    {
        [SerializeField] private string providerName = "SimpleText";
        public override string ProviderName => providerName;

        [SerializeField] private Text label;
        [SerializeField] private GameObject scrollIcon;


        [SerializeField] private float fadeSpeed = 6.5f;
        [SerializeField] private float scrollSpeed = 8f;
        [SerializeField] private InputActionReference accelAction;
        [SerializeField] private InputActionReference skipAction;

        /// <summary>
        /// This source is shared by all operations and is replaced on every TakeCancellation, so
        /// starting any call cancels the awaits of the previous one.
        /// </summary>
        private CancellationTokenSource cancelLastOperation;

        protected void Start()
        {
            // The actions must be enabled, or their triggered flag never becomes true in the wait
            // loop at the end of ShowMessageAsync.
            accelAction.action.Enable();
            skipAction.action.Enable();
        }

        protected void OnDestroy()
        {
            // Cancelling here ends any pending awaits instead of letting them resume against a
            // destroyed label.
            cancelLastOperation?.Cancel();
            accelAction.action.Disable();
            skipAction.action.Disable();
        }

        private CancellationToken TakeCancellation()
        {
            cancelLastOperation?.Cancel();
            cancelLastOperation = new CancellationTokenSource();
            return cancelLastOperation.Token;
        }

        public override void Open(Action onOpened)
        {
            // Open only stops the running fade or message and discards the new token; it shows
            // nothing itself.
            TakeCancellation();
            onOpened?.Invoke();
        }

        public override void Close(Action onClosed)
        {
            CloseAsync(onClosed).Forget();
        }

        private async UniTask CloseAsync(Action callback)
        {
            // Close fades out under its own token; if a later call cancels it, the finally block
            // still invokes the callback.
            var ct = TakeCancellation();

            try
            {
                await FadeOut(ct);
            }
            finally
            {
                callback();
            }
        }

        /// <summary>
        /// Alpha drops by fadeSpeed per unscaled second. For example, from 1 at 6.5 per second it
        /// reaches 0 in about 0.15 s, roughly 10 frames at 60 fps. The loop yields before the first
        /// step, so a label already at 0 still waits one frame.
        /// </summary>
        private async UniTask FadeOut(CancellationToken ct)
        {
            var color = label.color;
            var alpha = color.a;


            while (true)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);

                alpha -= fadeSpeed * Time.unscaledDeltaTime;
                // Breaking before the write means the last visible value is the exact 0 set below,
                // not a clamped leftover.
                if (alpha <= 0) break;
                alpha = Mathf.Clamp01(alpha);
                color.a = alpha;
                label.color = color;
            }

            color.a = 0;
            label.color = color;
        }

        /// <summary>
        /// Mirrors FadeOut, raising alpha to exactly 1, but its yields take no cancellation token.
        /// </summary>
        private async UniTask FadeIn()
        {
            var color = label.color;
            var alpha = color.a;

            while (true)
            {
                await UniTask.Yield();

                alpha += fadeSpeed * Time.unscaledDeltaTime;

                if (alpha >= 1f) break;

                alpha = Mathf.Clamp01(alpha);

                color.a = alpha;
                label.color = color;
            }

            color.a = 1;
            label.color = color;
        }

        public override void ShowMessage(DialogShowMessageSettings settings, Action onNext)
        {
            ShowMessageAsync(settings, onNext).Forget();
        }

        /// <summary>
        /// Cancels prior work, then runs the message; onNext fires in the finally block, including
        /// when a newer call cancels this one.
        /// </summary>
        public async UniTaskVoid ShowMessageAsync(DialogShowMessageSettings settings, Action onNext)
        {
            var ct = TakeCancellation();

            try
            {
                await ShowMessageAsync(settings, ct);
            }
            finally
            {
                onNext?.Invoke();
            }
        }

        private async UniTask ShowMessageAsync(DialogShowMessageSettings settings, CancellationToken ct)
        {
            await FadeOut(ct);


            // With the old text faded out, the label is emptied and set back to full alpha so the
            // scrolled characters appear fully opaque.
            label.text = "";
            var color = label.color;
            color.a = 1;
            label.color = color;

            var scroller = new RichTextScroller(settings.Message, TextScrollerLayoutingType.Hidden);

            while (!scroller.IsCompleted)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);

                // The scroller advances by scrollSpeed times the unscaled frame time; at the
                // default 8 and 60 fps that is about 0.133 per frame.
                scroller.Update(scrollSpeed * Time.unscaledDeltaTime);
                label.text = scroller.Scrolled;
            }

            // After completion the full source message replaces the scrolled output.
            label.text = settings.Message;

            // In auto mode, onNext fires as soon as the text is complete, with no icon and no wait
            // for input.
            if (settings.AutoMode) return;

            // Input is not polled during this half second of unscaled time.
            await UniTask.Delay(TimeSpan.FromSeconds(0.5), DelayType.UnscaledDeltaTime, PlayerLoopTiming.Update, ct);

            scrollIcon.SetActive(true);

            do
            {
                // The do-while yields first, so the first trigger check happens one frame after
                // the icon appears.
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }
            while (!accelAction.action.triggered && !skipAction.action.triggered);

            scrollIcon.SetActive(false);
        }
    }
}
