/*
 * Runs a modal shop screen. StartShop fills the list view from a ShopData, follows the player's
 * "Screw" item count to mark which rows are affordable, then freezes the game sequence, locks
 * player operation and suppresses BGM until CloseShop releases them. Start subscribes to the list
 * view's events: previewing shows a freshly created item, and submitting opens a confirmation
 * dialog that spends screws and adds the item. StartShop and CloseShop must alternate, because
 * calling either twice in a row throws. The class also registers itself as a subsystem and offers
 * a debug page that opens a shop listing every dictionary item.
 */
using System;
using System.Linq;
using AK.Wwise;
using Ixrolor;
using JalneNix.ItemSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Event = AK.Wwise.Event;

namespace JalneNix.UI
{
    public class UIShop : MonoBehaviour, ISubsystem, IDebugMenuPage
    {
        public bool IsRunning { get; private set; }
        private Action OnClosed { get; set; }

        [SerializeField] private UIShopDataEntryListView listView;
        [SerializeField] private ItemPreviewer itemPreviewer;
        [SerializeField] private Text titleText;

        /// <summary>
        /// Title used only by the debug shop built in OnDebugMenuGUI.
        /// </summary>
        [SerializeField] private ORLL.Unity.LocalizedString DEBUG_shopTitleForDebug;
        
        /// <summary>
        /// One key is passed to the freeze and lock calls and to their release calls, so CloseShop
        /// releases exactly what StartShop took.
        /// </summary>
        private static readonly string playerOperationLockKey = "JalneNix.UI.UIShop";

        [SerializeField] private UIConfirmDialog confirmDialog;
        
        public void StartShop(ShopData shopData, Action onClosed)
        {
            if (IsRunning)
                throw new InvalidOperationException("The shop is already running.");
            IsRunning = true;
            OnClosed = onClosed;
            
            // The previous title is disposed before it is replaced, and its callback rewrites the
            // title text whenever the localized text resolves.
            currentShopTitle?.Dispose();
            currentShopTitle = shopData.ShopTitle;
            currentShopTitle?.Initialize(t =>
            {
                titleText.text = t;
            });
            currentPurchaseEvent = shopData.EvPurchase;
            
            listView.BuildItemList(shopData.Entries);

            var itemSystem = SubsystemManager.GetSystem<ItemSystem.ItemSystem>();
            // Screws are the shop currency; the player's stack is found by template name, and null
            // means the player holds none.
            var screw = itemSystem.Items.FirstOrDefault(g => g.ItemTemplete.Name == "Screw");
            if (screw != null)
            {
                // The previous subscription is disposed first, so reopening the shop keeps only
                // one count listener.
                screwCountSubscription?.Dispose();
                screwCountSubscription = screw.OnUpdate.Subscribe(item => listView.UpdatePurchaseCapability(item.Count));
                // The current count is applied now rather than waiting for the next update.
                listView.UpdatePurchaseCapability(screw.Count);
            }
            else
            {
                // With no screws, only rows priced 0 or less count as affordable, because the row
                // check is price <= count.
                listView.UpdatePurchaseCapability(0);
            }
            
            listView.EnterMenuGroup();
            
            SubsystemManager.GetSystem<TimeManager>().FreezeGameSequence(playerOperationLockKey);
            SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.PlayerOperationLocker.Lock(playerOperationLockKey);
            SubsystemManager.GetSystem<BGMSystem>().SuppressionEffect.Lock(this);
        }

        public void CloseShop()
        {
            if (!IsRunning)
                throw new InvalidOperationException("The shop is not running.");
            // The callback runs before IsRunning is cleared and is then dropped, so it fires once
            // per session.
            OnClosed?.Invoke();
            OnClosed = null;
            IsRunning = false;

            // The list's menu group is left only if it is still active.
            if (listView.IsActive) listView.ReturnToParent();
            
            SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.PlayerOperationLocker.Unlock(playerOperationLockKey);
            SubsystemManager.GetSystem<TimeManager>().UnfreezeGameSequence(playerOperationLockKey, false);
            SubsystemManager.GetSystem<BGMSystem>().SuppressionEffect.Unlock(this);
        }

        protected virtual void Start()
        {
            // AddTo(this) ends both subscriptions when this component is destroyed.
            listView.OnPreviewItem.Subscribe(PreviewItem).AddTo(this);
            listView.OnSubmitItem.Subscribe(SubmitItem).AddTo(this);
        }

        private void PreviewItem(ShopDataEntry entry)
        {
            var item = SubsystemManager.GetSystem<ItemSystem.ItemSystem>().CreateItem(entry.ItemDictionaryName);
            itemPreviewer.Preview(item);
        }

        private void SubmitItem(ShopDataEntry entry)
        {
            var item = SubsystemManager.GetSystem<ItemSystem.ItemSystem>().CreateItem(entry.ItemDictionaryName);
            // The label is read once for the dialog text, so it does not follow later language
            // changes.
            var itemLabel = item.DisplayName.GetTextOneTime("");
            
            var itemSystem = SubsystemManager.GetSystem<ItemSystem.ItemSystem>();
            var screw = itemSystem.Items.FirstOrDefault(g => g.ItemTemplete.Name == "Screw");

            // These checks only log and return, so no dialog opens when the player cannot pay.
            if (screw == null)
            {
                Debug.LogWarning("ネジがありません。");
                return;
            }

            if (screw.Count < entry.Price)
            {
                Debug.LogWarning("ネジがたりません。");
                return;
            }
            
            confirmDialog.Open("購入", $"「{itemLabel}」を ￥{entry.Price} で購入しますか？", "かう", "キャンセル", () =>
            {
                // The checks are repeated because the stack may be gone or smaller by the time the
                // player confirms: price 10 with 12 screws at opening, then 5 spent elsewhere,
                // leaves 7 < 10 and logs an error.
                if (!itemSystem.Items.Contains(screw))
                {
                    Debug.LogError("ネジがありません。");
                    return;
                }
                if (screw.Count < entry.Price)
                {
                    Debug.LogError("ネジがたりません。");
                    return;
                }

                // Removes price screws from the stack, adds one of the item, then posts the shop's
                // purchase sound on this GameObject if one is set.
                screw.Throw(entry.Price);
                itemSystem.AddItem(item, 1, true);
                currentPurchaseEvent?.Post(gameObject);
            }, null);
        }

        // ReSharper disable once UnusedMember.Local
        private void OnDestroy()
        {
            currentShopTitle?.Dispose();
            screwCountSubscription?.Dispose();
            // Unlocking here releases the BGM suppression even if the component is destroyed while
            // a shop is open.
            SubsystemManager.GetSystem<BGMSystem>().SuppressionEffect.Unlock(this);
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
        }

        public void DisposeSystem()
        {
        }

        public string DebugMenuPageName => "UIShop";

        public void OnDebugMenuGUI()
        {
            if (GUILayout.Button("Start"))
            {
                // Every dictionary entry becomes a row with capacity 5 and price 10.
                var entries = SubsystemManager
                    .GetSystem<ItemSystem.ItemSystem>()
                    .ItemDictionary.Entries.Select(entry => new ShopDataEntry
                    {
                        Capacity = 5,
                        ItemDictionaryName = entry.Name,
                        Price = 10
                    });
                // A null close callback means closing the debug shop notifies nobody.
                StartShop(new ShopData(DEBUG_shopTitleForDebug, entries.ToArray()), null);
            }

            if (GUILayout.Button("Close"))
            {
                CloseShop();
            }
        }

        /// <summary>
        /// State of the open shop, replaced on each StartShop.
        /// </summary>
        private ORLL.Unity.LocalizedString currentShopTitle;
        private Event currentPurchaseEvent;
        private IDisposable screwCountSubscription;
    }
}
