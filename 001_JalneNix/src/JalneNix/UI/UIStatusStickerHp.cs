/*
 * Shows player HP as a row of tips, one per point of maximum HP, each filled if its index is below
 * the current HP, and slides the sticker horizontally to show or hide it. UpdateUI adds or removes
 * tips, alternating between templates, sets their fill states and posts a sound when HP rises.
 * ShowDelayedAsync and HideAsync share one cancellation source, so the newest request stops the
 * other. Each runs the slide and the tip animations together and awaits all of them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AK.Wwise;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using Skeu.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Event = AK.Wwise.Event;

namespace JalneNix.UI
{
    public class UIStatusStickerHp : MonoBehaviour
    {
        [SerializeField] private RectTransform tipsRoot;

        [SerializeField] private float appearingInterval = 0.1f;
        [SerializeField] private float appearingFadeDelay = 0.15f;

        /// <summary>
        /// Horizontal offset from the default position when hidden: with -20 the sticker rests 20
        /// units left of where it was at Start.
        /// </summary>
        [SerializeField] private float hideDelta = -20f;

        [SerializeField] private UIStatusStickerHpTip templateTipHeadBottom;
        [SerializeField] private UIStatusStickerHpTip templateTipBottom;
        [SerializeField] private UIStatusStickerHpTip templateTipTop;

        [SerializeField] private bool showDebugGui;

        [SerializeField] private Event evHpRecovery;

        private readonly List<UIStatusStickerHpTip> tips = new();

        /// <summary>
        /// Starts at int.MaxValue so that the first update never counts as recovery.
        /// </summary>
        private int tempHp = int.MaxValue;

        private Vector2 defaultPosition;

        private CancellationTokenSource cancelVisibility;

        private void Start()
        {
            // Recorded once. Every later slide targets this x, or this x plus hideDelta.
            defaultPosition = (transform as RectTransform).anchoredPosition;
        }

        public void UpdateUI(PlayerInfo pi)
        {
            var pHP = pi.PlayerMaxHP;
            var hp = pi.PlayerHP;

            if (tempHp < hp)
            {
                evHpRecovery.Post(gameObject);
            }

            tempHp = hp;

            // Templates are chosen by index: with 5 maximum HP the order is head-bottom, top,
            // bottom, top, bottom.
            for (var i = tips.Count; i < pHP; i++)
            {
                UIStatusStickerHpTip t = null;
                if (i == 0)
                {
                    t = templateTipHeadBottom;
                }
                else if (i % 2 == 0)
                {
                    t = templateTipBottom;
                }
                else
                {
                    t = templateTipTop;
                }

                tips.Add(Instantiate(t, tipsRoot));
            }

            // There is no increment, because RemoveAt shifts the next tip into index i. For
            // example, 6 tips with a maximum of 4 removes index 4 twice.
            for (var i = pHP; i < tips.Count;)
            {
                var tip = tips[i];
                tips.RemoveAt(i);
                Destroy(tip.gameObject);
            }

            for (var i = 0; i < tips.Count; i++)
            {
                tips[i].SetFilledState(i < hp);
            }
        }


        public async UniTask ShowDelayedAsync()
        {
            cancelVisibility?.Cancel();
            cancelVisibility = new CancellationTokenSource();
            var ct = cancelVisibility.Token;

            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(ShowStickerAsync(ct));

                for (var i = 0; i < tips.Count; i++)
                {
                    var tip = tips[i];
                    // Each tip starts appearingInterval after the previous one, in real time. With
                    // 0.1 seconds and 5 tips the last starts at 0.4 seconds. The tip draws its
                    // line over the same interval, so the lines follow one another.
                    factory.Add(tip.ShowAsync(appearingInterval, appearingFadeDelay, ct));
                    await UniTask.Delay(TimeSpan.FromSeconds(appearingInterval), DelayType.Realtime, cancellationToken: ct);
                }

                await factory.WhenAll();
            }
        }

        private UniTask ShowStickerAsync(CancellationToken ct)
        {
            return ShowStickerAsync(false, ct);
        }

        private UniTask HideStickerAsync(CancellationToken ct)
        {
            return ShowStickerAsync(true, ct);
        }

        private async UniTask ShowStickerAsync(bool hide, CancellationToken ct)
        {
            var duration = 2f;

            var rt = transform as RectTransform;


            var pos = rt.anchoredPosition;
            var from = pos.x;

            // Only x moves. The current y is kept.
            var to = hide ? defaultPosition.x + hideDelta : defaultPosition.x;

            var time = 0f;
            while (time < duration)
            {
                var t = time / duration;
                // An ease-out curve: at half the 2 seconds t2 is about 0.992, so almost all of the
                // motion happens early. It starts from the current x, so an interrupted slide
                // carries on smoothly.
                var t2 = 1 - Mathf.Pow(1 - t, 7);

                var p = Mathf.Lerp(from, to, t2);

                pos.x = p;
                rt.anchoredPosition = pos;

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                // Unscaled time lets the slide run while the time scale is zero.
                time += Time.unscaledDeltaTime;
            }

            pos.x = to;
            rt.anchoredPosition = pos;
        }

        public async UniTask HideAsync()
        {
            cancelVisibility?.Cancel();
            cancelVisibility = new CancellationTokenSource();
            var ct = cancelVisibility.Token;

            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(HideStickerAsync(ct));

                for (var i = 0; i < tips.Count; i++)
                {
                    var tip = tips[i];
                    // Unlike showing, all tips hide at the same time, with no stagger.
                    factory.Add(tip.HideAsync(ct));
                }

                await factory.WhenAll();
            }
        }

        private void OnDestroy()
        {
            cancelVisibility?.Cancel();
        }

        private void OnGUI()
        {
            if (!showDebugGui) return;

            if (GUILayout.Button("Show"))
            {
                ShowDelayedAsync().Forget();
            }

            if (GUILayout.Button("Hide"))
            {
                HideAsync().Forget();
            }
        }
    }
}
