/*
 * Item contracts. IItem covers names, icon, grouping limits, and use, throw and command hooks.
 * IEquipable adds an equipable flag and equip and unequip calls.
 */
using MessagePack;
using ORLL.Unity;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix.ItemSystem
{
    public enum CustomCommandAfterInvokeActionType
    {
        Default,
        Unpause
    }

    public interface IEquipable : IItem
    {
        bool IsEquipable { get; set; }
        bool OnEquip();
        bool OnUnequip();
    }

    /// <summary>
    /// MessagePack writes these union keys to identify each concrete item type in serialized data,
    /// so changing or reusing a key breaks data already stored.
    /// </summary>
    [Union(0, typeof(Items.ItemBase))]
    [Union(2, typeof(Items.ItemLantern))]
    [Union(3, typeof(Items.ItemStatic))]
    [Union(4, typeof(Items.ItemGreenTea))]
    [Union(5, typeof(Items.ItemGreenTeaGyokuro))]
    public interface IItem
    {
        string Name { get; }
        LocalizedString DisplayName { get; }
        LocalizedString Description { get; }
        AsyncAsset<Sprite> ItemIcon { get; }
        bool IsGroupable { get; }
        bool IsThrowable { get; }
        bool IsUsable { get; }
        int MaxGroupingCount { get; }
        /// <summary>
        /// The context is passed by ref, so changes the item makes to it reach the caller's
        /// variable.
        /// </summary>
        void OnUse(ref ItemUsingContext context);
        bool OnThrow();
        CustomCommandAfterInvokeActionType OnCommand(string commandName);
        ItemCommandList GetCommands();
    }
}
