/*
 * Dictionary-backed item whose use applies the entry's consume rule and then adds 1000 to player
 * HP.
 */
using UnityEngine;
using MessagePack;

namespace JalneNix.ItemSystem.Items
{
    [MessagePackObject]
    public class ItemGreenTeaGyokuro : ItemEntried
    {
        public override void OnUse(ref ItemUsingContext context)
        {
            base.OnUse(ref context);
            HPUp(1000);
        }
    }
}
