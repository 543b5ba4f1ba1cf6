/*
 * Writes to an int variable how many of the named item the pouch holds.
 */
using Ixrolor;
using JalneNix.ItemSystem;
using System.Linq;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "アイテム数取得")]
    public class GetItemCountCommand : EventCommand
    {
        [UnityEngine.SerializeField] private string itemName;
        [UnityEngine.SerializeField] private IntVariableReference destination;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            // Counts are summed across every group with that name: groups of 3 and 5 give 8, and
            // no match gives 0.
            var count = SubsystemManager.GetSystem<SaveSystem>().GameContext.s_ItemPouch.ItemList.Where(g => g.ItemTemplete.Name == itemName).Sum(g => g.Count);
            destination.SetValue(context, count);
            handle.Complete();
        }

    }
}
