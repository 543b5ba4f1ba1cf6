/*
 * State node that copies its input into a saved bool during state evaluation and outputs that
 * stored value. The value starts at defaultValue, may be replaced by a value loaded from the
 * store, and is written back each cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class SaveState : LogicGraphNode, IStateNode
    {
        [SerializeField]
        bool defaultValue;
        
        public SaveState()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Input, "Input", 1),
                new LogicGraphPort(PortType.Output, "Output", -1)
            };
        }

        protected override void OnRuntimeInitialize() => State.Value = defaultValue;

        private LogicGraphPort InputPort => ports[0];

        private LogicGraphPort OutputPort => ports[1];

        private NodeState State { get; } = new NodeState("state");

        public IEnumerable<NodeState> StatesToSave
        {
            get
            {
                yield return State;
            }
        }

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            // Reading the output goes through GetValue, which runs EvaluateState first in a normal
            // cycle, so the output shows the value latched in this cycle.
            if (outputPort == OutputPort)
                return State.Value;

            throw new ArgumentException();
        }

        public void EvaluateState(IEvaluationContext context)
        {
            var input = InputPort.Others.FirstOrDefault();
            // With no input linked, the previous value is kept.
            if (input != null)
            {
                State.Value = input.GetValue(context);
            }
        }
    }
}
