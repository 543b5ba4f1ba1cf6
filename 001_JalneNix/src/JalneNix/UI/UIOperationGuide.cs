/*
 * Shows the key guide for the current operation as a single line of text. Setting a guide cancels
 * any running refresh, fades the text out, replaces the per-item bindings, rebuilds the text,
 * waits delay seconds and fades back in. Each binding follows one item's key name and description.
 * Any change marks the text dirty, and LateUpdate then rebuilds it once per frame at most.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIOperationGuide : MonoBehaviour
    {
        [SerializeField] private UpdateMode updateMode = UpdateMode.Unscaled;
        [SerializeField] private TMPro.TextMeshProUGUI guideText;
        [SerializeField] private float fadeSpeed = 2f;
        [SerializeField] private float delay = 0.5f;

        /// <summary>
        /// One binding per item of CurrentGuide; they are owned here and disposed on each refresh
        /// and on destroy.
        /// </summary>
        private List<OperationGuideItemBinding> bindings = new List<OperationGuideItemBinding>();

        private float DeltaTime => updateMode.GetDeltaTime();

        private float Time => updateMode.GetTime();

        public IOperationGuide CurrentGuide { get; private set; }

        private CancellationTokenSource cancelRefresh;

        private bool isRebuildingRequested;

        public void SetGuide(IOperationGuide guide)
        {
            CurrentGuide = guide;
            Refresh();
        }

        public void Clear()
        {
            SetGuide(null);
        }

        private void Refresh()
        {
            // Cancelling the previous run stops its fade where it is. The new run starts from that
            // alpha, so a quick second call fades out from a partly faded text.
            cancelRefresh?.Cancel();
            cancelRefresh = new CancellationTokenSource();
            InternalRefresh(cancelRefresh.Token).Forget();
        }

        private async UniTaskVoid InternalRefresh(CancellationToken ct)
        {
            var c = guideText.color;
            var alpha = c.a;

            // Alpha drops by fadeSpeed per second; with the default of 2, a fully visible text
            // fades out in about 0.5 s.
            while (alpha > 0f)
            {
                alpha -= DeltaTime * fadeSpeed;
                c.a = Mathf.Clamp01(alpha);
                guideText.color = c;

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

            alpha = 0f;

            foreach (var b in bindings)
            {
                b.Dispose();
            }
            bindings.Clear();

            // A null guide leaves no bindings, so the text becomes empty.
            if (CurrentGuide != null)
            {
                foreach (var item in CurrentGuide.GuideItems)
                {
                    // The callback ignores the text it receives and only marks the whole line for
                    // rebuilding.
                    var b = new OperationGuideItemBinding(_ => RequestRebuilding());
                    b.SetItem(item);
                    bindings.Add(b);
                }
            }

            BuildGuideText();

            // When updateMode is Unscaled, the delay uses unscaled time, so it still elapses at a
            // time scale of zero.
            await UniTask.Delay(TimeSpan.FromSeconds(delay), updateMode == UpdateMode.Unscaled, PlayerLoopTiming.Update, ct);

            while (alpha < 1f)
            {
                alpha += DeltaTime * fadeSpeed;
                c.a = Mathf.Clamp01(alpha);
                guideText.color = c;

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }
        }

        private void BuildGuideText()
        {
            isRebuildingRequested = false;
            var sb = new StringBuilder();
            foreach (var b in bindings)
            {
                sb.Append(b.Text);
                // Five spaces separate the items, and five also follow the last item.
                sb.Append("     ");
            }

            guideText.text = sb.ToString();
        }

        /// <summary>
        /// Without immediate, the rebuild waits for LateUpdate, so several changes in one frame
        /// cost one rebuild.
        /// </summary>
        private void RequestRebuilding(bool immediate = false)
        {
            isRebuildingRequested = true;
            if (immediate)
            {
                BuildGuideText();
            }
        }

        private void LateUpdate()
        {
            if (isRebuildingRequested)
            {
                BuildGuideText();
            }
        }

        private void OnDestroy()
        {
            foreach (var b in bindings)
            {
                b.Dispose();
            }
            bindings.Clear();
        }

        private class OperationGuideItemBinding : IDisposable
        {
            /// <summary>
            /// Key name, then description; each shows ?? until its observable first emits.
            /// </summary>
            private static readonly string textFormat = "{0} {1}";

            private string KeyName { get; set; } = "??";
            private string Description { get; set; } = "??";

            public string Text => string.Format(textFormat, KeyName, Description);

            private Action<string> Refresh { get; }

            private IDisposable currentKeyNameSubscription;

            private IDisposable currentDescriptionSubscription;

            public OperationGuideItemBinding(Action<string> refresh)
            {
                Refresh = refresh;
            }

            public void SetItem(IOperationGuideItem guideItem)
            {
                // Subscriptions to a previous item are dropped before subscribing to the new one,
                // so one binding never listens to two items.
                currentKeyNameSubscription?.Dispose();
                currentKeyNameSubscription = null;
                currentDescriptionSubscription?.Dispose();
                currentDescriptionSubscription = null;
                currentKeyNameSubscription = guideItem.KeyName.Subscribe(UpdateKeyName);
                currentDescriptionSubscription = guideItem.Description.Subscribe(UpdateDescription);
            }

            private void UpdateKeyName(string keyName)
            {
                KeyName = keyName;
                Refresh?.Invoke(Text);
            }

            private void UpdateDescription(string description)
            {
                Description = description;
                Refresh?.Invoke(Text);
            }

            public void Dispose()
            {
                currentKeyNameSubscription?.Dispose();
                currentKeyNameSubscription = null;
                currentDescriptionSubscription?.Dispose();
                currentDescriptionSubscription = null;
            }
        }
    }
}
