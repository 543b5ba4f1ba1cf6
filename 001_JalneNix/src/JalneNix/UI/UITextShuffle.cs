/*
 * Animates a Text. SetText fades the current text out, restores full alpha, then reveals the new
 * string left to right with one random character trailing the fixed prefix each frame. The fade
 * and the shuffle each have their own cancellation source, so a newer SetText stops an older one's
 * fade at once, and stops the older shuffle when its own fade ends. Enabling the object replays
 * the shuffle on the text already shown.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalneNix.UI
{
    public class UITextShuffle : MonoBehaviour
    {
        [SerializeField] private Text target;
        [SerializeField] private float charPerSec = 30;
        [SerializeField] private bool shuffleOnEnable = true;
        [SerializeField] private bool fadeOnDisappear;
        [SerializeField] private UpdateMode updateMode;
        [SerializeField] private float fadeSpeed = 5f;
        
        private CancellationTokenSource CancelCurrentShuffle { get; set; }
        private CancellationTokenSource CancelCurrentFadeOut { get; set; }

        protected float SelfDeltaTime
        {
            get
            {
                switch (updateMode)
                {
                    case UpdateMode.Scaled:
                        return Time.deltaTime;
                    case UpdateMode.Unscaled:
                        return Time.unscaledDeltaTime;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void Reset()
        {
            target = GetComponent<Text>();
        }

        private void OnEnable()
        {
            SetText(target.text).Forget();
        }

        public async UniTask SetText(string text)
        {
            CancelCurrentFadeOut?.Cancel();
            CancelCurrentFadeOut = new CancellationTokenSource();
            await FadeOut(CancelCurrentFadeOut.Token);
            
            var color = target.color;
            color.a = 1;
            target.color = color;
            
            CancelCurrentShuffle?.Cancel();
            CancelCurrentShuffle = new CancellationTokenSource();
            await InternalShuffleText(text, CancelCurrentShuffle.Token);
        }

        private async UniTask InternalShuffleText(string text, CancellationToken ct)
        {
            target.text = "";

            float timer = 0;
            while (true)
            {
                // Example: 30 chars per second after 0.1 s fixes 3 characters, and a random
                // character from the text is shown as the fourth.
                int defX = Mathf.FloorToInt(timer * charPerSec);

                // An empty string ends at once with no text shown.
                if (defX >= text.Length) break;

                string deterministic = text.Substring(0, defX);
                char nonDeterministic = text[Random.Range(0, text.Length)];

                // A picked space is replaced by the real next character; defX is below the length
                // here, so the index is valid.
                if (nonDeterministic == ' ') nonDeterministic = text[defX];

                deterministic += nonDeterministic.ToString();

                target.text = deterministic;
                await UniTask.NextFrame(ct);


                timer += SelfDeltaTime;
            }

            target.text = text;
        }

        private async UniTask FadeOut(CancellationToken ct)
        {
            var color = target.color;
            while (true)
            {
                // Waits a frame before each step, so even a transparent text costs one frame;
                // alpha drops by fadeSpeed times frame time and ends at exactly 0.
                await UniTask.NextFrame(ct);
                color = target.color;
                float alpha = color.a;
                alpha -= SelfDeltaTime * fadeSpeed;
                if (alpha <= 0f) break;
                alpha = Mathf.Max(0f, alpha);
                color.a = alpha;
                target.color = color;
            }

            color = target.color;
            color.a = 0f;
            target.color = color;
        }
    }
}
