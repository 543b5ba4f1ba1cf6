/*
 * Obsolete shop menu that fills a shared item list with one row per shop entry, with the price as
 * a sub-item, then shows the list. A selection closes the list, and the list's completion clears
 * InOperation and hides the target object, so Show can only run again after the list has
 * completed.
 */
using UnityEngine;
using UniRx;
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;

namespace JalneNix.UI
{
    /// <summary>
    /// ショップ
    /// </summary>
    [System.Obsolete("ショップのMukuro移行に伴い廃止")]
    public class Shop : MonoBehaviour
    {
        /// <summary>
        /// メニューに表示しているアイテムリスト
        /// </summary>
        [SerializeField]
        GeneralItemList itemList;

        /// <summary>
        /// メニューの活性化操作の対象
        /// </summary>
        [SerializeField]
        GameObject target;


        /// <summary>
        /// 実行中か否か
        /// </summary>
        public bool InOperation { get; private set; } = false;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// 表示
        /// </summary>
        public System.IObservable<Unit> Show(ShopEntry[] entries)
        {
            // Refuses to start while either this shop or the list it drives is still open.
            if (InOperation || itemList.InOperation)
            {
                throw new System.InvalidOperationException("ショップはすでに起動中です。");
            }

            InOperation = true;

            itemList.Items.Clear();

            foreach (var entry in entries)
            {
                // Null entries are skipped, so the list may hold fewer rows than entries.
                if (entry == null) continue;

                var item = new JalneNix.UI.GeneralItemListItem(SubsystemManager.GetSystem<JalneNix.ItemSystem.ItemSystem>().CreateItem(entry.ItemDictionaryName));
                
                item.SubItems.Add(entry.Price.ToString());
                itemList.Items.Add(item);
            }

            target.SetActive(true);
            var observable = itemList.Show();
            // The first selected value closes the list, and the completion callback then resets
            // state, so closing is what ends an operation.
            observable.Subscribe(_ =>
            {
                OnSelected();
            }, () =>
            {
                OnClosed();
            });
            return observable;
        }

        private void OnSelected()
        {
            itemList.Close();
        }

        private void OnClosed()
        {
            InOperation = false;
            target.SetActive(false);
        }
    }
}
