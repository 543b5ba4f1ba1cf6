/*
 * Computes a logical OR over every output linked to the input port, returning false when nothing
 * is linked.
 */
using System;
using System.Linq;

namespace LogicGraphs
{
    public class Or : LogicGraphNode
    {
        public Or()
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

                // Returns at the first true input, so the remaining inputs are not evaluated in
                // this cycle.
                foreach (var input in InputPort.Others)
                    if (input.GetValue(context))
                        return true;
                return false;
            }

            throw new ArgumentException();
        }
    }
}
