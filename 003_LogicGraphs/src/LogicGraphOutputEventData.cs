/*
 * Event data carrying the bool value that output nodes send to ILogicGraphOutputTarget components.
 */
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class LogicGraphOutputEventData : BaseEventData
    {
        public bool Value { get; set; }

        public LogicGraphOutputEventData(EventSystem eventSystem, bool value) : base(eventSystem) => Value = value;
    }
}
