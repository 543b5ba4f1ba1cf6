using System.Collections.Generic;

namespace LogicGraphs
{
    /// <summary>
    /// A node with state: updated once per pass before outputs are read, saved after each pass.
    /// </summary>
    public interface IStateNode
    {
        IEnumerable<NodeState> StatesToSave { get; }

        void EvaluateState(IEvaluationContext context);
    }
}
