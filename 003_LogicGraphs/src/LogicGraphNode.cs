/*
 * Base for every node: it owns the ports, a per-cycle cache of output results and a flag marking
 * whether its state has been evaluated. Prepare resets both at the start of a cycle; GetValue
 * first makes sure a state node has updated its state, then evaluates a port through the subclass
 * at most once per cycle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    [Serializable]
    public abstract class LogicGraphNode
    {
        [SerializeField] protected LogicGraphPort[] ports;

        /// <summary>
        /// Key under which the runner saves and loads this node's states.
        /// </summary>
        [SerializeField] string nodeId = Guid.NewGuid().ToString();

        [SerializeField] private Vector2 nodePosition;


        private readonly Dictionary<LogicGraphPort, bool> resultCache = new Dictionary<LogicGraphPort, bool>();

        private bool stateEvaluated;

        public string NodeId => nodeId;

        public IEnumerable<LogicGraphPort> Ports => ports;

        public Vector2 Position
        {
            get => nodePosition;
            set => nodePosition = value;
        }

        public IReadOnlyDictionary<LogicGraphPort, bool> ResultCache => resultCache;

        public void RuntimeInitialize()
        {
            foreach (var port in Ports) port.RuntimeInitialize(this);

            OnRuntimeInitialize();
        }

        protected virtual void OnRuntimeInitialize()
        {
        }

        public void Prepare(bool skipStateEvaluation = false)
        {
            resultCache.Clear();
            // Passing true marks state as already evaluated, so the cycle reads the stored state
            // without recomputing it from inputs.
            stateEvaluated = skipStateEvaluation;
        }

        public void EnsureStateIsEvaluated(IEvaluationContext context)
        {
            if (stateEvaluated) return;

            if (this is IStateNode sn)
            {
                // The flag is set before EvaluateState, so a loop back into this node during its
                // own state update returns early and reads the old stored value instead of
                // recursing.
                stateEvaluated = true;
                sn.EvaluateState(context);
            }
        }

        public bool GetValue(IEvaluationContext context, LogicGraphPort outputPort)
        {
            EnsureStateIsEvaluated(context);

            if (!resultCache.TryGetValue(outputPort, out var value))
            {
                value = EvaluatePort(context, outputPort);
                resultCache.Add(outputPort, value);
            }

            return value;
        }

        protected abstract bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort);
    }
}
