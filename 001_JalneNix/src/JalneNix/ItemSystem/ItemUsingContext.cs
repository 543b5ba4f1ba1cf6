using UnityEngine;

namespace JalneNix.ItemSystem
{
    /// <summary>
    /// Carries the result of OnUse back to the caller. DoConsume says whether the item is spent.
    /// </summary>
    public class ItemUsingContext
    {
        public bool DoConsume { get; set; }
    }
}
