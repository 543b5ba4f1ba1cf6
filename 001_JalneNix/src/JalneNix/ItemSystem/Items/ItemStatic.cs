using UnityEngine;
using MessagePack;

namespace JalneNix.ItemSystem.Items
{
    /// <summary>
    /// Entry-backed item with no behaviour beyond ItemEntried.
    /// </summary>
    [MessagePackObject]
    public class ItemStatic : ItemEntried
    {
    }
}
