/*
 * Outputs the negation of the first output linked to its input port; when nothing is linked the
 * input counts as false, so the node outputs true.
 */
using System;
using System.Linq;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class Invert : LogicGraphNode
    {
        public Invert()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Input, "Input", 1),
                new LogicGraphPort(PortType.Output, "Output", -1)
            };
        }

        private LogicGraphPort InputPort => ports[0];

        private LogicGraphPort OutputPort => ports[1];

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            if (outputPort == OutputPort)
            {
                // Only the first link is read, and any further links are ignored.
                var input = InputPort.Others.FirstOrDefault()?.GetValue(context) ?? false;
                return !input;
            }

            throw new ArgumentException();
        }
    }
}
