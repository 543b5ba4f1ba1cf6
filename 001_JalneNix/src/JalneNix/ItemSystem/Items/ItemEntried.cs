/*
 * Item whose every property comes from an ItemDictionaryEntry. Only DictionaryEntryName is
 * serialized (key 0), so after loading, _Entry is null. The first read of Entry then looks the
 * name up through ItemSystem.GetEntry and caches the result through SetParams. Commands and
 * consumption also come from the entry, and no custom commands are offered.
 */
using UnityEngine;
using MessagePack;
using Seldemex.Utilities;

namespace JalneNix.ItemSystem.Items
{
    [MessagePackObject]
    public class ItemEntried : ItemBase
    {
        private ItemDictionaryEntry _Entry;

        [IgnoreMember]
        public override string Name => Entry.Name;
        
        [IgnoreMember]
        public override ORLL.Unity.LocalizedString DisplayName => Entry.DisplayName;

        [IgnoreMember]
        public override ORLL.Unity.LocalizedString Description => Entry.Description;

        [IgnoreMember]
        public override string ResourceName => Name;

        [IgnoreMember]
        public override bool IsGroupable => Entry.IsGroupable;

        [IgnoreMember]
        public override bool IsThrowable => Entry.IsThrowable;

        [IgnoreMember]
        public override bool IsUsable => Entry.IsUsable;

        [IgnoreMember]
        public override int MaxGroupingCount => Entry.MaxGroupingCount;

        [IgnoreMember]
        public override AsyncAsset<Sprite> ItemIcon => Entry.ItemIcon;

        [IgnoreMember]
        private ItemDictionaryEntry Entry
        {
            get
            {
                // Lazy resolution means the ItemSystem subsystem must be registered before any
                // property of a deserialized item is read.
                if (_Entry is null)
                {
                    ItemDictionaryEntry entry = SubsystemManager.GetSystem<ItemSystem>().GetEntry(DictionaryEntryName);
                    SetParams(entry);
                }
                return _Entry;
            }
            set
            {
                _Entry = value;
            }
            
        }

        /// <summary>
        /// Entry Name, which can be serialized.
        /// </summary>
        [Key(0)]
        public string DictionaryEntryName { get; set; }


        /// <summary>
        /// Storing the entry's name together with the entry keeps the serialized key consistent
        /// with the cached entry.
        /// </summary>
        public void SetParams(ItemDictionaryEntry entry)
        {
            _Entry = entry;
            DictionaryEntryName = entry.Name;
        }

        public override ItemCommandList GetCommands()
        {
            // The empty array means no custom commands, unlike the null used by ItemBase.
            return new ItemCommandList(Entry.ShowUse, Entry.ShowThrow, new ItemCommand[]{ });
        }

        public override void OnUse(ref ItemUsingContext context)
        {
            // Unlike the base class, whether the item is consumed depends on the entry's
            // DoConsume.
            context.DoConsume = Entry.DoConsume;
        }
    }
}
