/*
 * One input or output slot of a node, identified by a GUID-based id created in the constructor.
 * Its non-serialized list of linked ports is rebuilt by LogicGraph, and GetValue asks the parent
 * node set in RuntimeInitialize to evaluate this port.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class LogicGraphPort
    {
        [SerializeField] private string portId;
        [SerializeField] private PortType portType;
        [SerializeField] private string title;
        [SerializeField] private int accept = 1;

        [NonSerialized] private List<LogicGraphPort> others = new List<LogicGraphPort>();


        public LogicGraphPort(PortType portType, string title, int accept)
        {
            this.portType = portType;
            this.title = title;
            this.accept = accept;
            portId = Guid.NewGuid().ToString();
        }

        public string PortId => portId;

        public PortType PortType => portType;

        public string Title => title;

        public int Accept => accept;

        /// <summary>
        /// For an input port linked to outputs, these are the upstream output ports; reading one
        /// calls GetValue on the node that owns it.
        /// </summary>
        public IEnumerable<LogicGraphPort> Others => others;

        private LogicGraphNode Parent { get; set; }

        public void RuntimeInitialize(LogicGraphNode parent)
        {
            Parent = parent;
        }

        public void ClearOthers()
        {
            others.Clear();
        }

        public void AddOther(LogicGraphPort other)
        {
            others.Add(other);
        }

        /// <summary>
        /// Parent must already have been set by RuntimeInitialize.
        /// </summary>
        public bool GetValue(IEvaluationContext context) => Parent.GetValue(context, this);
    }
}
