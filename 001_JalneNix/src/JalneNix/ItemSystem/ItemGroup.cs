/*
 * A stack of identical items: one shared template instance plus a count, serialized with
 * MessagePack. Every count change that notifies goes through Update. Update fires the vanished
 * callback when the count reaches zero, then pushes the group to OnUpdate subscribers. The
 * callback is not serialized, so Initialize must supply it after construction or deserialization,
 * before the count can reach zero.
 */
using System;
using MessagePack;
using UniRx;
using UnityEngine;
using JalneNix.MainSystems.Save;

namespace JalneNix.ItemSystem
{
    [MessagePackObject]
    public class ItemGroup
    {
        public void Initialize(ItemGroupVanishedEvent onVanished)
        {
            OnVanished = onVanished;
        }
        [Key(0)]
        public IItem ItemTemplete { get; set; }
        [Key(1)]
        public int Count { get; set; }

        [IgnoreMember]
        public IObservable<ItemGroup> OnUpdate { get { return _OnUpdate; } }
        Subject<ItemGroup> _OnUpdate = new Subject<ItemGroup>();

        ItemGroupVanishedEvent OnVanished;
        [SerializationConstructor]
        public ItemGroup(IItem itemTemplete, int count)
        {
            ItemTemplete = itemTemplete;
            Count = count;
        }

        public ItemAddResult AddItem(IItem item)
        {
            if (ItemTemplete.Equals(item))
            {
                // A cap of 5 with Count 5 returns MatchedFull and leaves the group unchanged; with
                // Count 4 the group grows to 5 and returns MatchedOK.
                if (ItemTemplete.MaxGroupingCount <= Count) return ItemAddResult.MatchedFull;
                Count++;
                Update();
                return ItemAddResult.MatchedOK;
            }
            else return ItemAddResult.NotMatched;
        }

        /// <summary>
        /// Increments without checking MaxGroupingCount.
        /// </summary>
        public void AddItem()
        {
            Count++;
            Update();
        }

        public void Use()
        {
            // Count drops by one while OnUse runs; OnVanished is raised only afterwards, if the
            // item is consumed.
            if (Count < 1) throw new InvalidOperationException();
            Count--;
            ItemUsingContext context = new ItemUsingContext();
            ItemTemplete.OnUse(ref context);
            // An unconsumed item is put back through AddItem, which notifies once on its own.
            // Together with the Update below, subscribers receive two notifications for that one
            // use.
            if (!context.DoConsume) AddItem();
            Update();
        }

        public void Throw(int count = 1)
        {
            PickItem(count, true);
        }

        public CustomCommandAfterInvokeActionType CustomCommand(string CommandName)
        {
            return ItemTemplete.OnCommand(CommandName);
        }

        public IItem PickItem(int count = 1, bool update = true)
        {
            if (count <= 0) throw new ArgumentOutOfRangeException();
            if (count > Count) throw new InvalidOperationException();
            Count -= count;
            // With update false, notification is skipped unless the group has just emptied. The
            // returned object is the template itself, still shared with the group.
            if (Count == 0 | update) Update();
            return ItemTemplete;
        }

        void Update()
        {
            if (Count <= 0)
            {
                OnVanished(this);
            }
            _OnUpdate.OnNext(this);
        }

        public delegate void ItemGroupVanishedEvent(ItemGroup itemGroup);

        public enum ItemAddResult
        {
            NotMatched, MatchedOK, MatchedFull
        }
    }

}
