/*
 * Serializable shop description that UIShop.StartShop consumes: a localized title, the entry array
 * that fills the list view, and a Wwise event posted on each purchase. ShopDataEntry holds one
 * row's item dictionary name, its price in screws and its capacity.
 */
using System;
using System.Collections.Generic;
using AK.Wwise;
using ORLL.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using Event = AK.Wwise.Event;

namespace JalneNix.UI
{
    [Serializable]
    public class ShopData
    {
        [SerializeField] private LocalizedString shopTitle;
        [SerializeField] private ShopDataEntry[] entries;
        [SerializeField] private Event evPurchase;

        public ShopData()
        {
        }

        /// <summary>
        /// Leaves evPurchase unset, so shops built this way, such as the debug shop, post no
        /// purchase sound.
        /// </summary>
        public ShopData(LocalizedString shopTitle, ShopDataEntry[] e)
        {
            this.shopTitle = shopTitle;
            entries = e;
        }

        public LocalizedString ShopTitle => shopTitle;

        /// <summary>
        /// Returns the backing array itself, so the value is null when no entries were assigned.
        /// </summary>
        public IEnumerable<ShopDataEntry> Entries => entries;

        public Event EvPurchase => evPurchase;
    }

    [Serializable]
    public class ShopDataEntry
    {
        [SerializeField] private string itemDictionaryName;
        [SerializeField] private int price;
        [SerializeField] private int capacity;

        public string ItemDictionaryName
        {
            get => itemDictionaryName;
            set => itemDictionaryName = value;
        }

        public int Price
        {
            get => price;
            set => price = value;
        }

        public int Capacity
        {
            get => capacity;
            set => capacity = value;
        }
    }
}
