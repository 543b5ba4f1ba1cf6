/*
 * Edge-triggered latch: each state evaluation compares the Activate and Deactivate inputs with
 * their values from the previous cycle, sets the output on a chosen edge of Activate and clears it
 * on the same kind of edge of Deactivate. The previous inputs and the value are node states, and
 * they are saved only when saveState is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LogicGraphs
{
    public class Toggle : LogicGraphNode, IStateNode
    {
        [SerializeField] private bool respondToRise = true;
        [SerializeField] private bool respondToFall;
        [SerializeField] private bool saveState;
        [SerializeField] private bool defaultValue;

        private readonly NodeState prevActivate = new NodeState("prev_activate");
        private readonly NodeState prevDeactivate = new NodeState("prev_deactivate");
        private readonly NodeState value = new NodeState("value");

        public Toggle()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Input, "Activate", 1),
                new LogicGraphPort(PortType.Input, "Deactivate", 1),
                new LogicGraphPort(PortType.Output, "Output", -1)
            };
        }

        public IEnumerable<NodeState> StatesToSave
        {
            get
            {
                if (!saveState) yield break;
                yield return prevActivate;
                yield return prevDeactivate;
                yield return value;
            }
        }

        private LogicGraphPort ActivatePort => ports[0];

        private LogicGraphPort DeactivatePort => ports[1];

        private LogicGraphPort OutputPort => ports[2];

        protected override void OnRuntimeInitialize() => value.Value = defaultValue;


        public void EvaluateState(IEvaluationContext context)
        {
            // Unlinked inputs count as false.
            var activate = ActivatePort.Others.FirstOrDefault()?.GetValue(context) ?? false;
            var deactivate = DeactivatePort.Others.FirstOrDefault()?.GetValue(context) ?? false;
            var v = value.Value;

            // Example with rise only: prevActivate false and activate true gives trigActivate
            // true, so v becomes true; with fall enabled, prevActivate true and activate false
            // does the same.
            var trigActivate = respondToRise && !prevActivate.Value && activate;
            var trigDeactivate = respondToRise && !prevDeactivate.Value && deactivate;
            var fallActivate = respondToFall && prevActivate.Value && !activate;
            var fallDeactivate = respondToFall && prevDeactivate.Value && !deactivate;

            if (trigActivate || fallActivate) v = true;
            // This is applied after activation, so when both edges occur in one cycle the output
            // ends false.
            if (trigDeactivate || fallDeactivate) v = false;

            // Without saved state the previous inputs start false, so an input that is already
            // true on the first Update counts as a rising edge.
            prevActivate.Value = activate;
            prevDeactivate.Value = deactivate;

            value.Value = v;
        }


        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            if (outputPort == OutputPort) return value.Value;

            throw new ArgumentException();
        }
    }
}
