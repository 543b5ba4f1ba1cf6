/*
 * Draws the item list as a scrolling page of instantiated rows inside a mask that is a fixed
 * number of rows high. BuildView replaces every row with one template copy per item and registers
 * each with the menu group. When a row gains selection it reports through OnPreview, which moves
 * the visible window and the up and down markers and forwards the preview. Update eases the scroll
 * position toward that window each frame, and each row eases its own highlight the same way.
 * ItemPreviewer shows an item's icon, name and description, loading the icon asynchronously.
 */
using System.Collections.Generic;
using JalneNix.UI.UIOperation;
using UnityEngine;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Object = UnityEngine.Object;
using ORLL.Unity;
using Cysharp.Threading.Tasks;
using System.Threading;
using Seldemex.Utilities;

namespace JalneNix.UI
{
    [System.Obsolete("Skeu移行に伴い廃止。UIListViewをつかうこと")]
    public class RegularItemListView : GeneralItemListView
    {
        [SerializeField]
        private GameObject elementTemplete;
        [SerializeField]
        private RectTransform elementRoot;
        [SerializeField]
        private MenuGroup menuGroup;

        private List<RegularItemListViewItem> elements = new List<RegularItemListViewItem>();

        [SerializeField]
        private int itemsPerPage;
        [SerializeField]
        private int itemHeight;

        [SerializeField]
        private RectTransform scrollTarget;
        [SerializeField]
        private RectTransform scrollMask;

        [SerializeField]
        private Image upMarker;
        [SerializeField]
        private Image downMarker;

        [SerializeField] private Seldemex.Utilities.Math.UpdateMode updateMode;

        private int selectedIndex;

        /// <summary>
        /// currentRange is the index of the first visible row; viewRange is its eased, fractional
        /// counterpart used for the scroll offset.
        /// </summary>
        private int currentRange;
        private float viewRange;


        protected override void Activate()
        {
            menuGroup.Activate(true);
        }

        protected override void BuildView()
        {
            //アイテムリストの初期化
            {
                //elementRootの子をすべてDestroy
                var count = elementRoot.childCount;
                // Destroy takes effect at the end of the frame, so childCount and the child
                // indices stay stable while this loop runs.
                for (int i = 0; i < count; i++)
                {
                    Destroy(elementRoot.GetChild(i).gameObject);
                }
            }

            //メニューグループの初期化
            menuGroup.ClearChildren();

            //要素データの初期化
            elements.Clear();

            //アイテムリスト要素の生成
            foreach (var item in Items)
            {
                //テンプレを複製
                var itemObject = Instantiate(elementTemplete, elementRoot);
                itemObject.SetActive(true);

                //アイテムリスト要素コンポーネントを取得（動的に生成されたGameObjectにアタッチされてるのでこのタイミングじゃないと取れない）
                var element = itemObject.GetComponent<RegularItemListViewItem>();

                //アイテムデータを渡す
                element.Setup(item, OnPreview, OnSelected);

                //要素データに追加
                elements.Add(element);

                //メニューグループに要素を追加
                menuGroup.AddChild(element);
            }

            //スクロールマスクビューのサイズを変更
            //マスクのサイズを一行毎の高さ、項目表示可能数から計算
            var maskSizeDelta = scrollMask.sizeDelta;
            // For example, 5 rows per page at a height of 40 give a mask 200 high.
            maskSizeDelta.y = itemHeight * itemsPerPage;
            scrollMask.sizeDelta = maskSizeDelta;
        }

        private void OnPreview(RegularItemListViewItem item)
        {
            // The visible window runs from currentRange to currentRange + itemsPerPage - 1 and
            // moves only when the selected row falls outside it. With 5 per page and a range of 0,
            // selecting index 5 sets the range to 1, which shows rows 1 to 5. Selecting index 0
            // next sets it back to 0.
            selectedIndex = elements.IndexOf(item);

            var currentMin = currentRange;
            var currentMax = currentMin + itemsPerPage;

            if (selectedIndex < currentMin)
            {
                //範囲外であれば移動先にあわせる
                currentRange = selectedIndex;
            }
            else if (selectedIndex >= currentMax)
            {
                //範囲外であれば移動先にあわせる
                currentRange = selectedIndex - (itemsPerPage - 1);
            }

            // The up marker shows whenever the window starts after row 0. The down marker hides
            // only when the window's end equals the element count.
            upMarker.enabled = currentRange != 0;
            downMarker.enabled = currentRange + itemsPerPage != elements.Count;

            Preview?.Invoke(item.Item);
        }

        private void OnSelected(RegularItemListViewItem item)
        {
            Select?.Invoke(item.Item);
        }

        protected override void Start()
        {

        }

        protected override void Update()
        {
            // Positive y moves the content up by whole rows: once eased to a range of 3 with rows
            // 40 high, scrollTarget sits at 120.
            viewRange = Seldemex.Utilities.Math.Lerp(viewRange, currentRange, 0.4f, updateMode);

            var p = scrollTarget.anchoredPosition;
            p.y = viewRange * itemHeight;
            scrollTarget.anchoredPosition = p;
        }
    }

    public class RegularItemListViewItem : DynamicMenuItem
    {
        public ItemSystem.IItem Item { get; private set; }
        private Action<RegularItemListViewItem> OnPreview { get; set; }
        private Action<RegularItemListViewItem> OnSelected { get; set; }


        [SerializeField]
        private Text itemNameLabel;
        [SerializeField]
        private Image itemIconImage;
        [SerializeField]
        private Text itemSubLabel;

        [SerializeField]
        private float itemNameLabelShift;
        float itemNameLabelShiftDefault;

        [SerializeField]
        private Image[] fillTarget;
        [SerializeField]
        private Graphic[] colorSwitchTarget;
        [SerializeField]
        private Seldemex.Utilities.Math.UpdateMode updateMode;

        float targetRate;
        float currentRate;

        ORLL.Unity.LocalizedString displayNameLocalization;
        ORLL.Unity.LocalizedString DisplayNameLocalization
        {
            get => displayNameLocalization;
            set
            {
                displayNameLocalization?.Dispose();
                displayNameLocalization = value;
            }
        }

        /// <summary>
        /// Binds the row to an item and its callbacks. The display name is a cloned localized
        /// string whose callback writes into the label, and replacing it through the property
        /// disposes the previous clone.
        /// </summary>
        public void Setup(GeneralItemListItem item, Action<RegularItemListViewItem> onPreview,
            Action<RegularItemListViewItem> onSelected)
        {
            Item = item.Item;

            OnPreview = onPreview;
            OnSelected = onSelected;

            DisplayNameLocalization = Item.DisplayName.Clone();
            DisplayNameLocalization.Initialize((s) =>
            {
                this.itemNameLabel.text = s;
            });

            // The label's starting x is stored here so that Update offsets from it instead of
            // adding up shifts.
            itemNameLabelShiftDefault = this.itemNameLabel.rectTransform.anchoredPosition.x;

            //必ず次にやって来るであろうサブアイテムを取得
            if (item.SubItems.Count >= 1)
            {
                itemSubLabel.text = item.SubItems[0];
            }
            else
            {
                itemSubLabel.text = "";
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            // Selection sets the highlight target and calls the owner's OnPreview, which in
            // RegularItemListView scrolls the list and previews this row's item.
            targetRate = 1;
            OnPreview?.Invoke(this);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            targetRate = 0;
        }

        public void SelectItem()
        {
            Debug.Log("RegularItemListViewItem: Selected!");

            OnSelected?.Invoke(this);
        }

        protected virtual void Update()
        {
            // currentRate eases toward 0 or 1 and drives the fill, the color blend from
            // MonoColors[3] toward black, and the label slide. For example, a shift of 20 at a
            // rate of 0.5 moves the name 10 units right of its stored x.
            currentRate = Seldemex.Utilities.Math.Lerp(currentRate, targetRate, 0.3f, updateMode);

            foreach (var image in fillTarget)
            {
                image.fillAmount = currentRate;
            }

            foreach (var graphic in colorSwitchTarget)
            {
                graphic.color = Color.Lerp(UIOperationManager.Instance.MonoColors[3], Color.black, currentRate);
            }

            //名前のスライド
            var p = itemNameLabel.rectTransform.anchoredPosition;
            p.x = itemNameLabelShiftDefault + itemNameLabelShift * currentRate;
            itemNameLabel.rectTransform.anchoredPosition = p;
        }
    }

    public class RegularItemListViewMenuGroup : MenuGroup
    {
    }

    public class ItemPreviewer : MonoBehaviour
    {
        [SerializeField]
        private Image iconImage;

        [SerializeField]
        private Text displayNameText;

        ORLL.Unity.LocalizedString displayNameLocalization;

        ORLL.Unity.LocalizedString DisplayNameLocalization
        {
            get => displayNameLocalization;
            set
            {
                displayNameLocalization?.Dispose();
                displayNameLocalization = value;
            }
        }


        [SerializeField]
        private Text descriptionText;

        ORLL.Unity.LocalizedString descriptionLocalization;

        ORLL.Unity.LocalizedString DescriptionLocalization
        {
            get => descriptionLocalization;
            set
            {
                descriptionLocalization?.Dispose();
                descriptionLocalization = value;
            }
        }

        private CancellationTokenSource cancelShowItemIcon = null;


        /// <summary>
        /// A null item clears the icon, both texts and both localized strings, and cancels any
        /// pending icon load.
        /// </summary>
        public virtual void Preview(ItemSystem.IItem item)
        {
            if (item == null)
            {
                cancelShowItemIcon?.Cancel();
                iconImage.sprite = null;
                iconImage.color = Color.clear;
                DisplayNameLocalization = null;
                displayNameText.text = "";
                DescriptionLocalization = null;
                descriptionText.text = "";
                return;
            }

            //アイコン
            ShowItemIcon(item);

            //名前
            DisplayNameLocalization = item.DisplayName.Clone();
            DisplayNameLocalization.Initialize((s) =>
            {
                this.displayNameText.text = s;
            });

            //説明文
            DescriptionLocalization = item.Description.Clone();
            DescriptionLocalization.Initialize((s) =>
            {
                this.descriptionText.text = s;
            });
        }

        void ShowItemIcon(ItemSystem.IItem item)
        {
            // Each call cancels the previous load. If an earlier icon arrives after a newer
            // request, the cancellation check after the await throws, so the old icon never
            // replaces the newer one.
            cancelShowItemIcon?.Cancel();
            cancelShowItemIcon = new CancellationTokenSource();
            InternalShowItemIcon(item, cancelShowItemIcon.Token).Forget();
        }

        private async UniTaskVoid InternalShowItemIcon(ItemSystem.IItem item, CancellationToken ct)
        {
            var sprite = await item.ItemIcon.RequestAsset();
            ct.ThrowIfCancellationRequested();
            iconImage.sprite = sprite;
            // When there is no sprite, the image is made transparent instead of showing a plain
            // white box.
            iconImage.color = iconImage.sprite ? Color.white : Color.clear;
        }

        public virtual void Clear()
        {
            Preview(null);
        }

        /// <summary>
        /// Releases the localized strings still held when the previewer is destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            DisplayNameLocalization?.Dispose();
            DescriptionLocalization?.Dispose();
        }
    }
}
