/*
 * Wraps a list of items with a pluggable view. Callers fill Items, call Show and get back an
 * observable that fires on each selection and completes when the view closes. GeneralItemList
 * hands the view its Select, Preview and OnClose callbacks. The view builds its elements from the
 * host's Items, activates on the next frame and reports back through those callbacks. Selected
 * holds the wrapper of the last chosen item, and previews go to an ItemPreviewer.
 */
using System.Collections;
using System.Collections.Generic;
using JalneNix.ItemSystem;
using UniRx;
using UnityEngine;
using System.Linq;
using System;

namespace JalneNix.UI
{
    [Obsolete("Skeu移行に伴い廃止。UIListViewをつかうこと")]
    public class GeneralItemList : MonoBehaviour
    {
        [SerializeField]
        private GeneralItemListView view;
        [SerializeField]
        private ItemPreviewer previewer;

        public List<string> SubItemLabels { get; private set;} = new List<string>();

        [SerializeField]
        private ItemDictionary DEBUG_ItemDictionary;

        public GeneralItemListItemCollection Items
        {
            get
            {                
                // The collection is created lazily on first access, so it exists even before
                // Start.
                EnsureInitialized();
                return items;
            }
            private set
            {
                EnsureInitialized();
                items = value;
            }
        }

        public GeneralItemListItem Selected { get; private set; }

        Subject<Unit> CurrentStream { get; set; }
        public bool InOperation { get; private set; }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        private GeneralItemListItemCollection items;



        private bool isInitialized = false;

        /// <summary>
        /// The flag is set before assigning through the Items setter, which calls back into this
        /// method; in the reverse order the two calls would recurse without end.
        /// </summary>
        private void EnsureInitialized()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            Items = new GeneralItemListItemCollection(OnAddItem);
        }





        public IObservable<Unit> Show()
        {
            Debug.Log("GeneralItemList: Show()");

            EnsureInitialized();

            // A second Show while one is open returns an observable that emits once on the next
            // frame instead of the selection stream. The same happens when the view refuses to
            // open.
            if (InOperation || CurrentStream != null)
            {
                return Observable.NextFrame();
            }

            if (view.Show(this, Select, Preview, OnClose))
            {
                // CurrentStream stays non-null until OnClose completes it, and that is what blocks
                // overlapping Show calls.
                InOperation = true;

                CurrentStream = new Subject<Unit>();
                return CurrentStream;
            }
            else
            {
                return Observable.NextFrame();
            }
        }

        private void Preview(IItem item)
        {
            previewer.Preview(item);
        }

        private void Select(IItem item)
        {
            EnsureInitialized();

            // The match is by reference to the wrapped item. When no wrapper matches, Selected
            // keeps its previous value but the stream still emits.
            var selected = Items.FirstOrDefault(e => e.Item == item);
            if (selected != null)
            {
                Selected = selected;
            }

            CurrentStream?.OnNext(Unit.Default);
        }

        /// <summary>
        /// The view calls this when it closes. It completes the stream returned by Show and resets
        /// the state so Show can run again; once the stream is gone, further calls do nothing.
        /// </summary>
        private void OnClose()
        {
            if (CurrentStream == null)
            {
                return;
            }

            InOperation = false;

            CurrentStream.OnCompleted();
            CurrentStream = null;
        }

        /// <summary>
        /// Closing goes through the view, whose Close invokes the OnClose callback it was given in
        /// Show.
        /// </summary>
        public void Close()
        {
            view.Close();
        }


        private void OnAddItem(GeneralItemListItem item)
        {

        }
    }

    [Obsolete("Skeu移行に伴い廃止。UIListViewをつかうこと")]
    public abstract class GeneralItemListView : MonoBehaviour
    {
        protected System.Action<IItem> Select;
        protected System.Action<IItem> Preview;
        public GeneralItemList Host { get; private set; }
        public bool InOperation { get; private set; }

        protected Action OnClose { get; set; }

        protected GeneralItemListItemCollection Items => Host?.Items;

        protected abstract void Start();

        protected abstract void Update();


        /// <summary>
        /// While already open, this returns false and changes nothing. Otherwise it stores the host
        /// and callbacks, rebuilds the elements from the host's Items and defers Activate to the
        /// next frame.
        /// </summary>
        public virtual bool Show(GeneralItemList host, System.Action<IItem> select, System.Action<IItem> preview, Action onClose)
        {
            if (InOperation) return false;

            Host = host;
            OnClose = onClose;

            Select = select;
            Preview = preview;
            InOperation = true;
            BuildView();

            Observable.NextFrame().Subscribe(_ =>
            {
                Activate();
            });

            return true;
        }

        /// <summary>
        /// リスト上のすべての要素をクリアし、次に出せるようにリセットする
        /// </summary>
        protected abstract void BuildView();

        /// <summary>
        /// Does nothing unless the view is open, and clears the open flag before invoking the
        /// callback.
        /// </summary>
        public virtual void Close()
        {
            if (!InOperation) return;
            InOperation = false;
            OnClose?.Invoke();
        }

        /// <summary>
        /// 表示はしている状態に移行
        /// </summary>
        protected abstract void Activate();
    }

    [Obsolete("Skeu移行に伴い廃止。UIListViewをつかうこと")]
    public class GeneralItemListItemCollection : IList<GeneralItemListItem>
    {
        private Action<GeneralItemListItem> OnAdd { get; set; }

        List<GeneralItemListItem> items = new List<GeneralItemListItem>();

        public GeneralItemListItemCollection()
        {

        }

        public GeneralItemListItemCollection(System.Action<GeneralItemListItem> onAdd)
        {
            OnAdd = onAdd;
        }

        public GeneralItemListItem this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public int Count => items.Count;

        public bool IsReadOnly => false;

        public void Add(IItem item)
        {
            var newItem = new GeneralItemListItem(item);
            Add(newItem);
        }

        /// <summary>
        /// Only this method, and Add(IItem) through it, calls the OnAdd callback; Insert and the
        /// indexer setter bypass it.
        /// </summary>
        public void Add(GeneralItemListItem item)
        {
            items.Add(item);
            OnAdd?.Invoke(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(GeneralItemListItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(GeneralItemListItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<GeneralItemListItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public int IndexOf(GeneralItemListItem item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, GeneralItemListItem item)
        {
            items.Insert(index, item);
        }

        public bool Remove(GeneralItemListItem item)
        {
            return items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    [Obsolete("Skeu移行に伴い廃止。UIListViewをつかうこと")]
    public class GeneralItemListItem
    {
        /// <summary>
        /// Holds extra text shown with the item; the regular list view uses only the first entry,
        /// as its sub label.
        /// </summary>
        public List<string> SubItems { get; private set; } = new List<string>();


        public GeneralItemListItem(IItem item)
        {
            Item = item;
        }

        public IItem Item { get; private set; }
    }
}
