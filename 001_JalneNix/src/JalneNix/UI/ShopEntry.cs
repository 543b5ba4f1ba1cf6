/*
 * Holds one serialized shop row for the Unity inspector: an item dictionary name, a price and a
 * capacity, each behind a plain get/set property, with the same fields as ShopDataEntry and marked
 * obsolete.
 */
using System;
using UnityEngine;

namespace JalneNix.UI
{
    [Serializable]
    [Obsolete("ショップのMukuro移行に伴い廃止")]
    public class ShopEntry
    {
        [SerializeField] private string itemDictionaryName;
        [SerializeField] private int price;
        [SerializeField] private int capacity;

        public string ItemDictionaryName
        {
            get { return itemDictionaryName; }
            set { itemDictionaryName = value; }
        }

        public int Price
        {
            get { return price; }
            set { price = value; }
        }

        public int Capacity
        {
            get { return capacity; }
            set { capacity = value; }
        }
    }
}
