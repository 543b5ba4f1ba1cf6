/*
 * Default IItem with fixed base values: name "Base", not groupable, throwable, not usable, a group
 * limit of 99 and no icon. Subclasses override these values. Equality is by value over the name,
 * resource name, flags and group limit, so two instances with the same values count as the same
 * item. The SaveSystem is looked up lazily from SubsystemManager and cached. By default the item
 * offers use and throw commands, allows throwing, and is consumed when used.
 */
using JalneNix.MainSystems.Save;
using Seldemex.Utilities;
using MessagePack;
using UnityEngine;

namespace JalneNix.ItemSystem.Items
{
    [MessagePackObject]
    public class ItemBase : IItem
    {
        private SaveSystem saveSystem;

        [IgnoreMember]
        public virtual string Name => "Base";

        [IgnoreMember]
        public virtual ORLL.Unity.LocalizedString DisplayName => new ORLL.Unity.LocalizedString("Item/DisplayName/Base", "Base");

        [IgnoreMember]
        public virtual ORLL.Unity.LocalizedString Description => new ORLL.Unity.LocalizedString("Item/Description/Base", "No description");

        [IgnoreMember]
        public virtual string ResourceName => Name;

        [IgnoreMember]
        public virtual bool IsGroupable => false;

        [IgnoreMember]
        public virtual bool IsThrowable => true;

        [IgnoreMember]
        public virtual bool IsUsable => false;

        [IgnoreMember]
        public virtual int MaxGroupingCount => 99;

        [IgnoreMember]
        public virtual AsyncAsset<Sprite> ItemIcon => null;

        [IgnoreMember]
        protected SaveSystem SaveSystem { 
            get
            {
                // The lookup happens on first access rather than at construction, so items created
                // before the save system exists still work later.
                if (saveSystem == null) saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                return saveSystem;
            } 
        }

        /// <summary>
        /// Compares only the listed properties. Two ItemEntried instances built from the same
        /// dictionary entry are therefore equal even though they are different objects.
        /// </summary>
        public override bool Equals(object obj)
        {
            ItemBase item = obj as ItemBase;
            return item != null &&
                   Name == item.Name &&
                   ResourceName == item.ResourceName &&
                   IsGroupable == item.IsGroupable &&
                   IsThrowable == item.IsThrowable &&
                   IsUsable == item.IsUsable &&
                   MaxGroupingCount == item.MaxGroupingCount;
        }


        /// <summary>
        /// 持ち物のポーズページからDisplaySelectedしたときにアイテムから呼ばれる
        /// </summary>
        public virtual ItemCommandList GetCommands()
        {
            // Shows both use and throw. CustomCommands is null, which UIItemCommandManager counts
            // as no custom commands.
            return new ItemCommandList(true, true, null);
        }


        /// <summary>
        /// 持ち物のポーズページからアイテムを使用したときにアイテムから呼ばれる
        /// </summary>
        public virtual CustomCommandAfterInvokeActionType OnCommand(string commandName)
        {
            // Default tells the caller to take no special menu action after the command.
            return CustomCommandAfterInvokeActionType.Default;
        }

        /// <summary>
        /// 持ち物のポージページからアイテムを捨てるときにアイテムから呼ばれる
        /// ゲームがthrow(アイテムを捨てること?)を成功させる or したくないとき・・・true
        /// それ以外でフラグを立てるとき・・・false
        /// </summary>
        /// <returns></returns>
        public virtual bool OnThrow()
        {
            // Returning true lets the throw go ahead.
            return true;
        }

        /// <summary>
        /// 持ち物のポーズから使用したときにアイテムから呼ばれる
        /// </summary>
        public virtual void OnUse(ref ItemUsingContext context)
        {
            // Using a base item always consumes it.
            context.DoConsume = true;
        }

        protected void HPUp(int amount)
        {
            // Adds the amount to the player's HP directly, with no clamping here. It does nothing
            // when no SaveSystem can be resolved.
            if (SaveSystem != null) SaveSystem.GameContext.s_PlayerInfo.PlayerHP += amount;
        }
    }
}
