/*
 * Handler for logic object state changes. It extends IEventSystemHandler, so Unity's ExecuteEvents
 * can target it.
 */
using UnityEngine.EventSystems;

namespace JalneNix.LogicGraphs
{
    public interface ILogicObjectEventHandler : IEventSystemHandler
    {
        bool TriggerOnRestore { get; }
        void OnStateChanged(bool isActive);
    }
}
