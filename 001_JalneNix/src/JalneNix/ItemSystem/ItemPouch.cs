/*
 * Keeps the player's items as a list of ItemGroup, which MessagePack stores under key 0, and
 * pushes a Unit through OnPouchUpdate whenever the contents change. AddItem offers the item to
 * each existing group in list order. The first group that answers MatchedOK or MatchedFull ends
 * the scan. If no group matched, a new group of count 1 is appended and given OnVanished as its
 * vanish callback, and groups later use that callback to remove themselves. After construction or
 * deserialization, every stored group is wired to OnVanished once.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace JalneNix.ItemSystem
{
    [MessagePackObject]
    public class ItemPouch : IMessagePackSerializationCallbackReceiver
    {
        /// <summary>
        /// Guards InitializeAllItemGroups so it runs once per instance. Both the constructor and
        /// MessagePack's after-deserialize callback call OnAfterDeserialize, and without this flag
        /// each group would get its vanish callback registered twice.
        /// </summary>
        private bool AreItemGroupsInitializedOnStart = false;

        [IgnoreMember]
        public IObservable<Unit> OnPouchUpdate => _OnPouchUpdate;

        private Subject<Unit> _OnPouchUpdate = new Subject<Unit>();

        [KeyAttribute(0)]
        public List<ItemGroup> InternalItemList { get; }

        [SerializationConstructor]
        public ItemPouch (List<ItemGroup> internalItemList)
        {
            InternalItemList = internalItemList;
            OnAfterDeserialize();
        }

        [IgnoreMember]
        public IReadOnlyList<ItemGroup> ItemList => InternalItemList;

        /// <summary>
        /// Called by ItemGroup instance, when ItemGroup has become invalid to hold any items.
        /// </summary>
        /// <param name="itemGroup"></param>
        public void OnVanished(ItemGroup itemGroup)
        {
            // The update event fires even when the group was not in the list.
            if (InternalItemList.Contains(itemGroup)) InternalItemList.Remove(itemGroup);
            UpdatePage();
        }
        
        public ItemAddError AddItem(IItem item)
        {
            bool groupAlreadyExisted = false;
            bool isLimitedError = false;
            // Any result other than MatchedOK or MatchedFull moves on to the next group.
            foreach (var group in InternalItemList)
            {
                var result = group.AddItem(item);
                if (result == ItemGroup.ItemAddResult.MatchedOK)
                {
                    groupAlreadyExisted = true;
                    break;
                }
                else if(result == ItemGroup.ItemAddResult.MatchedFull)
                {
                    groupAlreadyExisted = true;
                    isLimitedError = true;
                    break;
                }
            }
            // No existing group claimed the item, so it starts a new group holding one unit.
            if (!groupAlreadyExisted)
            {
                //新規でグループ作る
                ItemGroup group = new ItemGroup(item, 1);
                InternalItemList.Add(group);
                // The group is added to the list before Initialize so that an immediate vanish
                // callback can find and remove it.
                group.Initialize(new ItemGroup.ItemGroupVanishedEvent(OnVanished));

                UpdatePage();
                return null;
            }
            else if (isLimitedError)
            {
                // A matching group that is already full turns the add into an error, and no update
                // event is sent.
                return new ItemAddError("You can't have it any more");
            }
            else
            {
                UpdatePage();
                return null;
            }
        }

        private void UpdatePage()
        {
            // Subscribers such as UIItemPouchManager redraw when this fires.
            _OnPouchUpdate.OnNext(Unit.Default);
        }

        public class ItemAddError
        {
            public readonly string Message;
            public ItemAddError(string message) {
                Message = message;
            }
        }

        //Serialization Callback receivers
        public void OnBeforeSerialize()
        {

        }

        public void OnAfterDeserialize()
        {
            InitializeAllItemGroups(false);
        }

        //At the first time when this referred from MainSystem, initialize all ItemGroups
        private void InitializeAllItemGroups(bool force = false)
        {
            if (AreItemGroupsInitializedOnStart) return;

            AreItemGroupsInitializedOnStart = true;
            foreach (var item in InternalItemList)
            {
                item.Initialize(new ItemGroup.ItemGroupVanishedEvent(OnVanished));
            }
        }
    }
}
