using UnityEngine.EventSystems;

namespace LogicGraphs
{
    /// <summary>
    /// Scene component a graph sends values to through ExecuteEvents.
    /// </summary>
    public interface ILogicGraphOutputTarget : IEventSystemHandler
    {
        void ApplyLogicState(bool value, bool isStateRestoration);
    }
}
