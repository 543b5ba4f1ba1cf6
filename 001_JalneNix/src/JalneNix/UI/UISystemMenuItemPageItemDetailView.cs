/*
 * Shows the icon, name and description of the item highlighted in the item page's menu group and
 * crossfades between items. Start subscribes to selection changes and runs an initial clear with
 * no item. Each change cancels the previous transition and starts SetNewItem, which fades the old
 * content out, waits for the new icon, swaps the localized texts and then fades back in. The fade
 * value outlives transitions, so after a cancellation the next transition continues from the
 * current alpha.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;
using ORLL.Unity;
using static Seldemex.Utilities.Math;
using Skeu;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UISystemMenuItemPageItemDetailView : MonoBehaviour
    {
        [SerializeField] private SkeuMenuGroup targetMenuGroup;
        [SerializeField] private Image itemIconImage;
        [SerializeField] private Text itemDisplayNameText;
        [SerializeField] private Text itemDescriptionText;
        [SerializeField] private UpdateMode updateMode;
        [SerializeField] private float fadeSpeed = 12f;

        /// <summary>
        /// Unscaled time keeps the fade moving while the time scale is zero, for example during a
        /// pause.
        /// </summary>
        private float DeltaTime => updateMode == UpdateMode.Scaled ? Time.deltaTime : Time.unscaledDeltaTime;

        private IItem bindedItem;
        /// <summary>
        /// Alpha from 0 to 1, applied to the icon and both texts.
        /// </summary>
        private float fade = 0f;
        private LocalizedString lc_displayName;
        private LocalizedString lc_description;
        private CancellationTokenSource SetNewItemCancel;

        private void Start()
        {
            targetMenuGroup.OnSelectedMenuItemChanged += UpdateView;
            SetNewItemCancel?.Cancel();
            SetNewItemCancel = new CancellationTokenSource();
            SetNewItem(null, SetNewItemCancel.Token).Forget();
        }

        #region Set Values

        private void UpdateView(SkeuMenuItem newValue)
        {
            if (newValue is UISystemMenuItemPageListItem item)
            {
                var i = item.BindedItem;

                SetNewItemCancel?.Cancel();
                SetNewItemCancel = new CancellationTokenSource();
                SetNewItem(i.ItemTemplete, SetNewItemCancel.Token).Forget();
            }
        }

        private void SetFade()
        {
            // An image without a sprite stays fully transparent whatever the fade.
            if (itemIconImage.sprite == null) SetAlpha(itemIconImage, 0f);
            else SetAlpha(itemIconImage, fade);
            SetAlpha(itemDisplayNameText, fade);
            SetAlpha(itemDescriptionText, fade);
        }
        
        private static void SetAlpha(Graphic target, float alpha)
        {
            // The fade can overshoot by one step before it is snapped: 0.95 + 12 × 0.016 = 1.142
            // is clamped to 1.
            alpha = Mathf.Clamp01(alpha);
            var c = target.color;
            c.a = alpha;
            target.color = c;
        }

        private async UniTask SetNewItem(IItem item, CancellationToken ct)
        {
            // Runs for a different item, or for null when nothing is bound, which covers the
            // initial clear; reselecting the same item does nothing.
            if (bindedItem != item
                || (item == null && bindedItem == null))
            {
                bindedItem = item;
                // The icon request starts before the fade-out so that it loads at the same time.
                var loadIcon = bindedItem?.ItemIcon.RequestAsset();

                // With fadeSpeed 12 at 60 fps, each frame removes 0.2, so fading out from 1 takes
                // five frames.
                while (fade > 0f)
                {
                    // A cancellation is swallowed and ends the method quietly, leaving fade
                    // partway for the next transition.
                    await UniTask.NextFrame(PlayerLoopTiming.Update, ct).SuppressCancellationThrow();
                    if (ct.IsCancellationRequested) return;

                    fade -= fadeSpeed * DeltaTime;
                    SetFade();
                }

                // The last step may go below zero, so the value is snapped back to the boundary.
                fade = 0f;

                if (loadIcon == null)
                {
                    itemIconImage.sprite = null;
                }
                else
                {
                    var t = await loadIcon.Value;
                    if (ct.IsCancellationRequested) return;

                    itemIconImage.sprite = t;
                }

                // The old localized strings are disposed so their callbacks stop writing into the
                // texts.
                lc_displayName?.Dispose();
                lc_description?.Dispose();

                if (bindedItem == null)
                {
                    lc_displayName = null;
                    lc_description = null;
                    itemDisplayNameText.text = "";
                    itemDescriptionText.text = "";
                }
                else
                {
                    lc_displayName = bindedItem.DisplayName.Clone();
                    lc_description = bindedItem.Description.Clone();

                    lc_displayName.Initialize(t =>
                    {
                        itemDisplayNameText.text = t;
                    });
                    lc_description.Initialize(t =>
                    {
                        itemDescriptionText.text = t;
                    });
                }

                // The fade-in mirrors the fade-out and also ends on cancellation without resetting
                // fade.
                while (fade < 1f)
                {
                    await UniTask.NextFrame(PlayerLoopTiming.Update, ct).SuppressCancellationThrow();
                    if (ct.IsCancellationRequested) return;

                    fade += fadeSpeed * DeltaTime;
                    SetFade();
                }

                fade = 1f;
            }
        }

        #endregion
    }
}
