/*
 * Binds a sequence of values to pooled item objects and re-publishes their preview and submit
 * events as its own. BuildItemList walks the values, creating items from the prefab under itemRoot
 * only when the pool runs out, then deactivates the rest. Items publish their bound value when
 * focused or submitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace JalneNix.UI
{
    public abstract class UIListViewBase<T> : global::Skeu.SkeuMenuGroup
    {
        [SerializeField] private GameObject listViewItemPrefab;
        [SerializeField] private RectTransform itemRoot;

        private ReactiveCollection<UIListViewItemBase<T>> InternalItems { get; } = new ReactiveCollection<UIListViewItemBase<T>>();
        public IReadOnlyReactiveCollection<UIListViewItemBase<T>> Items => InternalItems;

        /// <summary>
        /// Each item's streams are subscribed to these when the item is created, so listeners here
        /// hear every item, including ones added later.
        /// </summary>
        private Subject<T> onPreviewItem { get; } = new Subject<T>();
        public IObservable<T> OnPreviewItem => onPreviewItem;
        private Subject<T> onSubmitItem { get; } = new Subject<T>();
        public IObservable<T> OnSubmitItem => onSubmitItem;

        public void BuildItemList(IEnumerable<T> items)
        {
            int i = 0;
            foreach (var item in items)
            {
                // Items are added one at a time, so the pool grows exactly when i reaches its
                // count.
                if (InternalItems.Count == i)
                {
                    PrepareNewItem();
                }
                else if(InternalItems.Count < i)
                {
                    throw new InvalidOperationException();
                }
                
                var listViewItem = InternalItems[i];
                listViewItem.BindItem(item);
                listViewItem.gameObject.SetActive(true);
                    
                i++;
            }

            for (; i < InternalItems.Count; i++)
            {
                InternalItems[i].gameObject.SetActive(false);
            }
        }

        private UIListViewItemBase<T> PrepareNewItem()
        {
            var instance = Instantiate(listViewItemPrefab, itemRoot);
            
            var listViewItem = instance.GetComponent<UIListViewItemBase<T>>();

            // The prefab must carry a UIListViewItemBase<T> component, or this throws.
            if (listViewItem == null)
                throw new InvalidOperationException();
            
            instance.transform.SetAsLastSibling();
            
            InternalItems.Add(listViewItem);
            
            listViewItem.OnPreviewItem.Subscribe(onPreviewItem);
            listViewItem.OnSubmitItem.Subscribe(onSubmitItem);

            return listViewItem;
        }
    }

    public abstract class UIListViewItemBase<T> : global::Skeu.SkeuMenuItem
    {
        protected Subject<T> OnSubmitItemSubject { get; } = new Subject<T>();
        protected Subject<T> OnPreviewItemSubject { get; } = new Subject<T>();
        
        public IObservable<T> OnSubmitItem => OnSubmitItemSubject;
        public IObservable<T> OnPreviewItem => OnPreviewItemSubject;
        
        public abstract T BindedItem { get; }
        public abstract void BindItem(T item);

        /// <summary>
        /// Submit is published only when a value is bound, while focus publishes the bound value
        /// even if it is null.
        /// </summary>
        protected override void OnSubmit()
        {
            base.OnSubmit();
            if(BindedItem != null) OnSubmitItemSubject.OnNext(BindedItem);
        }

        public override Cysharp.Threading.Tasks.UniTask OnFocused()
        {
            OnPreviewItemSubject.OnNext(BindedItem);
            return base.OnFocused();
        }

        /// <summary>
        /// Completing the streams ends subscriptions held on this item when it is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            OnSubmitItemSubject.OnCompleted();
            OnPreviewItemSubject.OnCompleted();
        }
    }
}
