using System.Collections.Generic;

namespace LogicGraphs
{
    /// <summary>
    /// Marks a group of a store as held by a runner. Held groups are shared by every locker, so two
    /// runners cannot hold the same group of the same store at once.
    /// </summary>
    public class StateStoreGroupLocker
    {
        private static readonly HashSet<(ILogicGraphStateStore, string)> Held = new HashSet<(ILogicGraphStateStore, string)>();

        /// <summary>
        /// False when the group is already held.
        /// </summary>
        public bool Lock(ILogicGraphStateStore store, string group) => Held.Add((store, group));

        public void Unlock(ILogicGraphStateStore store, string group) => Held.Remove((store, group));
    }
}
