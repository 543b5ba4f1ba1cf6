/*
 * Reveals a UI Text character by character when the state satisfies stateIn. After a delay, each
 * frame shows the prefix revealed so far at charPerSec plus one random character drawn from the
 * text, then settles on the full source text. A state that fails stateIn only clears
 * currentTarget, so the next matching state replays the reveal; the text is not hidden again.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Skeu
{
    public class TextShuffle : SkeuAnimationModule
    {
        [SerializeField]
        StateTagEvaluator stateIn;

        [SerializeField]
        UnityEngine.UI.Text target;

        [SerializeField]
        float charPerSec = 30;

        [SerializeField]
        protected float delay = 0f;

        [SerializeField]
        bool hideByAlpha = false;

        UniTask currentTask;
        /// <summary>
        /// Starting at -1 means the first matching state always runs, since neither 1 nor 0 has
        /// been recorded yet.
        /// </summary>
        float currentTarget = -1;

        string currentShuffledText;

        string CurrentShuffledText
        {
            get { return currentShuffledText; }
            set
            {
                currentShuffledText = value;
                target.text         = value;
            }
        }

        string sourceText;

        public string SourceText
        {
            get
            {
                // If the Text no longer shows what this module last wrote, something else changed
                // it, so that content becomes the new source; otherwise the cached source is kept.
                if (currentShuffledText != target.text)
                    sourceText = target.text;
                return sourceText;
            }
        }

        CancellationTokenSource cancel;

        void Start()
        {
            if (!target)
                target = GetComponent<UnityEngine.UI.Text>();
        }

        public async override UniTask Execute(StateTag tag, float delay)
        {
            if (stateIn.Evaluate(tag))
            {
                if (currentTarget == 1f)
                    return;

                currentTarget = 1f;
                cancel?.Cancel();
                cancel = new CancellationTokenSource();
                currentTask = Shuffle(charPerSec, delay, cancel.Token).Preserve();
                await currentTask.Preserve();
            }
            else
            {
                currentTarget = 0f;
            }
        }

        async UniTask Shuffle(float charPerSec, float delay, CancellationToken ct)
        {
            var endText = SourceText;
            // Blanking before the delay keeps the text hidden while it waits.
            CurrentShuffledText = "";

            await UniTask
                  .Delay(System.TimeSpan.FromSeconds(delay + this.delay),
                         UpdateMode == SkeuAnimationModuleUpdateMode.Unscaled, cancellationToken: ct);

            if (ct.IsCancellationRequested)
                return;

            var t = 0f;
            while (true)
            {
                // idx counts the revealed characters: at 30 characters per second, 0.1 s gives idx
                // 3. The loop ends once idx reaches the text length.
                var idx = Mathf.FloorToInt(t * charPerSec);
                if (idx >= SourceText.Length)
                    break;

                var result = SourceText.Substring(0, idx);
                var shuffledChar = SourceText[Random.Range(0, SourceText.Length)];

                // Prevent the fake text from empty.
                if (shuffledChar == ' ')
                    shuffledChar = SourceText[idx];

                result += shuffledChar.ToString();

                // With hideByAlpha, later characters are appended inside a fully transparent
                // rich-text colour tag, which keeps the layout close to that of the final text.
                if (hideByAlpha)
                    result = result + "<color=#ffffff00>" + SourceText.Substring(idx, SourceText.Length - idx - 1) +
                             "</color>";

                CurrentShuffledText = result;
                await UniTask.NextFrame();
                if (ct.IsCancellationRequested)
                    return;
                t += SelfDeltaTime;
            }

            CurrentShuffledText = SourceText;
        }
    }
}
