/*
 * Dictionary-backed item whose use applies the entry's consume rule and then raises player HP by
 * 2.
 */
using MessagePack;

namespace JalneNix.ItemSystem.Items
{
    [MessagePackObject]
    public class ItemGreenTea : ItemEntried
    {

        public override void OnUse(ref ItemUsingContext context)
        {
            base.OnUse(ref context);
            HPUp(2);
        }

    }
}
