/*
 * Subsystem that fronts the item pouch kept in the save system's game context. It creates items by
 * name through ItemFactory, adds them to the pouch one unit at a time, and fires the ItemGet
 * notification once the whole count succeeds. Pouch is reached through SaveSystem, which is only
 * assigned in InitializeSystem, so Items, OnPouchUpdate and AddItem need InitializeSystem to have
 * run first. It also draws a debug page. That page can add items by a typed name or one button per
 * dictionary entry, and it lists the current groups with their counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using UnityEngine;
using UniRx;
using Seldemex.Utilities;
using JalneNix.MainSystems.Save;
using JalneNix.UI.UIOperation;
using UnityEngine.AddressableAssets;
using JalneNix.UI;

namespace JalneNix.ItemSystem
{
    public class ItemSystem : ISubsystem, IDebugMenuPage
    {
        private SaveSystem SaveSystem { get; set; }
        /// <summary>
        /// Pouch is re-read from the save system on every access, so a replaced GameContext is
        /// picked up without rebinding.
        /// </summary>
        private ItemPouch Pouch => SaveSystem.GameContext.s_ItemPouch;

        public IReadOnlyList<ItemGroup> Items => Pouch.ItemList;
        public IObservable<Unit> OnPouchUpdate => Pouch.OnPouchUpdate;
        public ItemDictionary ItemDictionary { get; }

        private ItemGet ItemGetNotification { get; }
        private ItemFactory Factory { get; }

        public ItemSystem(ItemDictionary itemDictionary, ItemGet itemGet)
        {
            ItemDictionary = itemDictionary;
            ItemGetNotification = itemGet;
            Factory = new ItemFactory(itemDictionary);
        }


        /// <summary>
        /// Add the item into pouch by given name
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns>When successfully added, it returns null. Or, it returns ItemAddError.</returns>
        public ItemPouch.ItemAddError AddItem(string itemName, int count = 1, bool withNotification = true)
        {
            IItem target = CreateItem(itemName);
            return AddItem(target, count, withNotification);
        }

        /// <summary>
        /// Add the item into pouch with specified quantity
        /// </summary>
        /// <param name="target"></param>
        /// <param name="count"></param>
        /// <returns>When successfully added, it returns null. Or, it returns ItemAddError.</returns>
        public ItemPouch.ItemAddError AddItem(IItem target, int count = 1, bool withNotification = true)
        {
            //Count 回実行する。
            for (int i = 0; i < count; i++)
            {
                var result = Pouch.AddItem(target);
                if (result != null) return result; //ErrorItemPouch
            }

            // The notification reports the full requested count and is only reached when every
            // unit was added.
            if(withNotification) ItemGetNotification.NewItem(target, count);

            return null;
        }

        public IItem CreateItem(string itemName)
        {
            return Factory.CreateItem(itemName);
        }

        public ItemDictionaryEntry GetEntry(string dictionaryName)
        {
            // Returns the first entry whose Name matches exactly, or null when none does.
            return ItemDictionary.Entries.Where(a => a.Name == dictionaryName).FirstOrDefault();
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
            SaveSystem = SubsystemManager.GetSystem<SaveSystem>();
        }

        public void DisposeSystem()
        {
        }

        public string DebugMenuPageName => "ItemSystem";


        string DebugItemNameToAdd { get; set; }
        public void OnDebugMenuGUI()
        {
            //Add item to PLAYER
            GUILayout.BeginHorizontal();
            DebugItemNameToAdd = GUILayout.TextField(DebugItemNameToAdd);
            // The group listing at the bottom reads the pouch through SaveSystem.Current's
            // GameContext, not through the Pouch property.
            var Context = SubsystemManager.GetSystem<SaveSystem>().Current;
            if (GUILayout.Button("Add"))
            {
                AddItem(DebugItemNameToAdd);
            }
            GUILayout.EndHorizontal();
            if (GUILayout.Button("Add All Items"))
            {
                foreach (var entry in ItemDictionary.Entries)
                {
                    // Adds one unit of every dictionary entry, each with its own notification;
                    // failures are ignored.
                    AddItem(entry.Name);
                }
            }
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            // The i counter lays entry buttons out in columns of five. After every fifth button a
            // new vertical group starts, so 12 entries give columns of 5, 5 and 2.
            var i = 0;
            foreach (var entry in ItemDictionary.Entries)
            {
                if (GUILayout.Button(entry.Name))
                {
                    AddItem(entry.Name);
                }

                i = i + 1;
                if (i % 5 == 0)
                {
                    GUILayout.EndVertical();
                    GUILayout.BeginVertical();
                }
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            foreach (var item in Context.GameContext.s_ItemPouch.ItemList)
            {
                GUILayout.Label($"{item.ItemTemplete.Name}, {item.Count}");
            }
        }
    }
}
