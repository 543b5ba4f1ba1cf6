/*
 * Removes count units of the named item from the item pouch, one Throw(1) at a time.
 */
using JalneNix.ItemSystem;
using Ixrolor;
using System;
using System.Linq;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "アイテムの消費")]
    public class ConsumeItemCommand : EventCommand
    {
        [SerializeField] private string itemName = "";
        [SerializeField] private int count = 1;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
            var itemGroup = saveSystem.GameContext.s_ItemPouch.ItemList.FirstOrDefault(g => g.ItemTemplete.Name == itemName);

            // When the current group runs out, the pouch is searched again. An error thrown
            // partway through leaves the earlier removals in place and the handle uncompleted. For
            // example, count 3 against a single group of 2 removes two items and then throws. A
            // count of 0 or less completes without checking for the item.
            for (int i = 0; i < count; i++)
            {
                if (itemGroup == null || itemGroup.Count <= 0)
                {
                    itemGroup = saveSystem.GameContext.s_ItemPouch.ItemList.FirstOrDefault(g => g.ItemTemplete.Name == itemName);
                }
                if (itemGroup == null)
                {
                    throw new ArgumentException("消費対象のアイテムがありません。");
                }
                else if (itemGroup.Count > 0)
                {
                    itemGroup?.Throw(1);
                }
                else
                {
                    throw new ArgumentException("アイテム数が不足しています。");
                }
            }

            handle.Complete();
        }
    }
}
