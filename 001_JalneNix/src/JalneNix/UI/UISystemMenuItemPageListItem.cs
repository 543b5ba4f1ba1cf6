/*
 * One row of the item page. SetItem binds an item group and a submit callback, starts an icon
 * load, follows the localized display name and keeps the count text in step with the group's
 * updates. Each SetItem disposes the previous count subscription and cancels the previous icon
 * load first, so a reused row follows only its newest item. Submitting the row runs the stored
 * callback.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;
using ORLL.Unity;
using Skeu;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace JalneNix.UI
{
    public class UISystemMenuItemPageListItem : SkeuMenuItem
    {
        [SerializeField] private Image itemIconImage;
        [SerializeField] private Text itemDisplayNameText;
        [SerializeField] private Text itemCountText;

        private LocalizedString lc_displayName;

        private Action onSubmit;

        public ItemGroup BindedItem { get; private set; }
        private IDisposable onBindedItemUpdatedSubscription { get; set; }
        private CancellationTokenSource LoadIconImageCancel { get; set; }

        public void SetItem(ItemGroup item, Action onSubmit)
        {
            onBindedItemUpdatedSubscription?.Dispose();

            BindedItem = item;
            this.onSubmit = onSubmit;

            LoadIconImageCancel?.Cancel();

            // A null item still drops the old subscription and load but leaves the old icon and
            // texts showing.
            if (BindedItem != null)
            {
                LoadIconImageCancel = new CancellationTokenSource();
                RequestIconImage(LoadIconImageCancel.Token).Forget();

                lc_displayName?.Dispose();
                lc_displayName = BindedItem.ItemTemplete.DisplayName.Clone();
                lc_displayName.Initialize(t =>
                {
                    itemDisplayNameText.text = t;
                });

                // The count is shown now and then rewritten on every update of the group.
                itemCountText.text = BindedItem.Count.ToString();

                onBindedItemUpdatedSubscription = BindedItem.OnUpdate.Subscribe(_ =>
                {
                    itemCountText.text = BindedItem.Count.ToString();
                });
            }
        }

        private async UniTask RequestIconImage(CancellationToken ct)
        {
            var icon = await BindedItem.ItemTemplete.ItemIcon.RequestAsset();
            // A superseded load ends here without setting the sprite.
            if (ct.IsCancellationRequested) throw new OperationCanceledException();

            itemIconImage.sprite = icon;
        }

        #region Submit

        protected override void OnSubmit()
        {
            onSubmit?.Invoke();
        }

        #endregion
    }
}
