/*
 * One shop row. Binding an entry creates a throwaway item from the dictionary name to load its
 * icon asynchronously, follow its localized display name and show the price. SetPurchaseCapability
 * tints the price text and later restores its original color. A cancellation source per row makes
 * a newer bind drop an older icon load, and OnDestroy cancels the pending load and disposes the
 * name.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using ORLL.Unity;
using JalneNix.ItemSystem;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace JalneNix.UI
{
    public class UIShopDataEntryListViewItem : UIListViewItemBase<ShopDataEntry>
    {
        [SerializeField] private Image itemIconImage;
        [SerializeField] private Text itemDisplayNameText;
        [SerializeField] private Text itemPriceText;
        [SerializeField] private Color unpurchasableColor;
        /// <summary>
        /// Captured the first time the row turns unpurchasable; a purchasable call made before that
        /// leaves the color untouched.
        /// </summary>
        private Color? defaultColor;
        private LocalizedString displayName;
        private CancellationTokenSource cancelShowItemIcon;

        public override ShopDataEntry BindedItem => bindedItem;

        private ShopDataEntry bindedItem { get; set; }

        public override void BindItem(ShopDataEntry entry)
        {
            bindedItem = entry;

            // A null entry clears the binding but leaves the previous icon, name and price on
            // screen.
            if (bindedItem != null)
            {
                var item = SubsystemManager.GetSystem<ItemSystem.ItemSystem>().CreateItem(entry.ItemDictionaryName);

                ShowItemIcon(item);

                displayName?.Dispose();
                // The row initializes and disposes its own clone, and the old clone is disposed
                // first so its callback stops writing the text.
                displayName = item.DisplayName.Clone();
                displayName.Initialize(t =>
                {
                    itemDisplayNameText.text = t;
                });

                itemPriceText.text = "￥ " + entry.Price;
            }
        }

        public void SetPurchaseCapability(bool purchasable)
        {
            if (purchasable)
            {
                if (defaultColor != null) itemPriceText.color = defaultColor.Value;
            }
            else
            {
                // ??= keeps the first captured color, so two unpurchasable calls in a row do not
                // record the unpurchasable color as the default.
                defaultColor ??= itemPriceText.color;
                itemPriceText.color = unpurchasableColor;
            }
        }

        #region ShowItemIcon

        private void ShowItemIcon(IItem item)
        {
            cancelShowItemIcon?.Cancel();
            cancelShowItemIcon = new CancellationTokenSource();
            InternalShowItemIcon(item, cancelShowItemIcon.Token).Forget();
        }

        private async UniTaskVoid InternalShowItemIcon(IItem item, CancellationToken ct)
        {
            var icon = await item.ItemIcon.RequestAsset();
            // A load superseded by a newer bind or by OnDestroy stops here without touching the
            // image.
            if (ct.IsCancellationRequested) throw new OperationCanceledException();

            itemIconImage.sprite = icon;
            // A missing sprite turns the image clear instead of showing a blank white box.
            itemIconImage.color = itemIconImage.sprite ? Color.white : Color.clear;
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            displayName?.Dispose();
            cancelShowItemIcon?.Cancel();
        }
    }
}
