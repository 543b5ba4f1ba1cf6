/*
 * Computes a logical AND over every output linked to the input port, evaluating each one through
 * the node that owns it; with nothing linked the node yields false rather than true.
 */
using System;
using System.Linq;

namespace LogicGraphs
{
    public class And : LogicGraphNode
    {
        public And()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Input, "Input", -1),
                new LogicGraphPort(PortType.Output, "Output", -1)
            };
        }

        private LogicGraphPort InputPort => ports[0];

        private LogicGraphPort OutputPort => ports[1];

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            if (outputPort == OutputPort)
            {
                if (!InputPort.Others.Any()) return false;

                // Stops at the first false input, so the remaining inputs are not evaluated in
                // this cycle.
                foreach (var input in InputPort.Others)
                    if (!input.GetValue(context))
                        return false;
                return true;
            }

            throw new ArgumentException();
        }
    }
}
