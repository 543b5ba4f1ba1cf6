/*
 * Shows dialog messages as subtitles. Each message first fades out the previous text, then types
 * the new one in step by step with a RichTextScroller, and waits for the accel or skip input
 * action before calling onNext. Close fades the text out before it invokes its callback, while
 * Open calls back at once. All fades, scrolling and the pause use unscaled time, so subtitles
 * still advance when the time scale is zero. The two input actions are enabled in Start and
 * disabled in OnDestroy, so they stay live for the component's whole lifetime.
 */
using System;
using Cysharp.Threading.Tasks;
using Ixrolor.Dialog;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using JalneNix.UI;
using Debug = UnityEngine.Debug;
using Text = UnityEngine.UI.Text;

namespace JalneNix.Ixrolor
{
    public class CutSubtitlesDialogProvider : DialogProviderBase
    {
        [SerializeField]
        private Text subtitle;
        
        [SerializeField]
        private float fadeSpeed = 6.5f;

        [SerializeField]
        private float scrollSpeed = 8f;
        
        [SerializeField]
        private GameObject scrollIcon;
        
        [SerializeField]
        private string accelButton = "Act1";
        
        [SerializeField]
        private string skipButton = "Act2";

        [SerializeField]
        private InputActionReference accelAction;

        [SerializeField]
        private InputActionReference skipAction;

        public override string ProviderName => "CutSubtitles";

        protected void Start()
        {
            accelAction.action.Enable();
            skipAction.action.Enable();
        }

        protected void OnDestroy()
        {
            accelAction.action.Disable();
            skipAction.action.Disable();
        }

        public override void Open(Action onOpened)
        {
            onOpened?.Invoke();
        }
        
        public override void Close(Action onClosed)
        {
            // Returns at once; the callback runs only after the fade finishes on later frames.
            CloseAsync(onClosed).Forget();
        }

        private async UniTask CloseAsync(Action callback)
        {
            await FadeOut();
            callback();
        }
        
        private async UniTask FadeOut()
        {
            var c = subtitle.color;
            var value = c.a;

            while (true)
            {
                await UniTask.Yield();

                // The loop breaks before writing once alpha drops to zero or below, and the lines
                // after it snap alpha to exactly 0. For example, with alpha 0.1 and a frame of
                // 0.02 s, 0.1 − 0.13 = −0.03 breaks, then alpha is set to 0.
                value -= fadeSpeed * Time.unscaledDeltaTime;
                if (value <= 0.0f) break;
                
                value = Mathf.Clamp01(value);
                c.a = value;

                subtitle.color = c;
            }
            
            c.a = 0.0f;
            subtitle.color = c;
        }
        
        private async UniTask FadeIn()
        {
            var c = subtitle.color;
            var value = c.a;

            while (true)
            {
                await UniTask.Yield();

                value += fadeSpeed * Time.unscaledDeltaTime;
                if (value >= 1.0f) break;
                
                value = Mathf.Clamp01(value);
                c.a = value;

                subtitle.color = c;
            }
            
            c.a = 1.0f;
            subtitle.color = c;
        }
        
        public override void ShowMessage(DialogShowMessageSettings settings, Action onNext)
        {
            ShowMessageAsync(settings, onNext).Forget();
        }

        private async UniTask ShowMessageAsync(DialogShowMessageSettings settings, Action onNext)
        {
            // The old text fades out first, then the text is emptied and alpha is restored to 1,
            // so the new message is visible as soon as it starts to scroll.
            await FadeOut();

            subtitle.text = "";
            var c = subtitle.color;
            c.a = 1.0f;
            subtitle.color = c;
            
            var scroller = new RichTextScroller(settings.Message, TextScrollerLayoutingType.Hidden);

            // Yields one frame per step and shows the scroller's current prefix until it reports
            // completion.
            while (!scroller.IsCompleted)
            {
                await UniTask.Yield();
                
                scroller.Update(scrollSpeed * Time.unscaledDeltaTime);

                subtitle.text = scroller.Scrolled;
            }

            // Sets the full message after scrolling, so the final text is exactly settings.Message
            // whatever the scroller last produced.
            subtitle.text = settings.Message;
            // The true argument makes this half-second pause ignore the time scale, like the
            // fades.
            await UniTask.Delay(TimeSpan.FromSeconds(0.5), true);
            scrollIcon.SetActive(true);

            // The do-while yields at least one frame before it checks input. Either action
            // advances, and the code does not tell them apart.
            do
            {
                await UniTask.Yield();
            } while (!accelAction.action.triggered && !skipAction.action.triggered);
            
            scrollIcon.SetActive(false);
            onNext?.Invoke();
        }

        public override void ShowMenu(DialogShowMenuSettings settings, Action<int> onSelected)
        {
            throw new NotImplementedException();
        }
    }
}
