/*
 * Runs one graph against a state store group. The constructor locks the group, links the graph,
 * loads saved node states and pushes the restored values to the output nodes flagged as
 * restoration. Each Update, unless the runner is disposed, clears caches, lets every state node
 * update once, drives the output nodes and writes node states back to the store with a commit.
 * Dispose releases the lock.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class LogicGraphRunner : IDisposable
    {
        public readonly StateStoreGroupLocker LockerInstance = new StateStoreGroupLocker();

        public LogicGraphRunner(LogicGraph graph, IExposedPropertyTable referenceResolver, ILogicGraphStateStore stateStore, string stateGroup)
        {
            if (!LockerInstance.Lock(stateStore, stateGroup))
            {
                Debug.LogError("This group in the state store is locked by another LogicGraphRunner. We can't run same LogicGraph at the same time when \"Graph Asset\" is set as a group for the State Store because it may cause state conflict.");
                throw new InvalidOperationException();
            }

            Graph = graph;
            Context = new EvaluationContext(referenceResolver, stateStore, stateGroup);

            // This must run before state is loaded, because OnRuntimeInitialize resets state nodes
            // to their defaults and would overwrite the loaded values.
            Graph.RuntimeInitialize();

            //load state
            foreach (var node in Graph.Nodes)
                if (node is IStateNode sn)
                    foreach (var state in sn.StatesToSave)
                        if (Context.TryGetState(node.NodeId, state.Key, out bool value))
                            state.Value = value;

            // States are marked as evaluated, so the first outputs show the loaded values rather
            // than ones recomputed from current inputs.
            PrepareForEvaluation(true);
            EvaluateOutputs(true);
        }

        public LogicGraph Graph { get; }

        private EvaluationContext Context { get; }

        public bool IsDisposed { get; private set; }

        public void Update()
        {
            if (IsDisposed) return;
            PrepareForEvaluation();
            EvaluateStates();
            EvaluateOutputs(false);
        }

        private void PrepareForEvaluation(bool skipStateEvaluation = false)
        {
            foreach (var node in Graph.Nodes) node.Prepare(skipStateEvaluation);
        }

        private void EvaluateStates()
        {
            // Runs before outputs so that every state node updates this cycle, even when no output
            // reads it.
            foreach (var node in Graph.Nodes) node.EnsureStateIsEvaluated(Context);
        }


        private void EvaluateOutputs(bool isStateRestoration)
        {
            foreach (var node in Graph.Nodes.OfType<IOutputNode>()) node.EvaluateOutput(Context, isStateRestoration);

            CollectStates();
        }

        private void CollectStates()
        {
            //store state
            foreach (var node in Graph.Nodes)
                if (node is IStateNode sn)
                    foreach (var state in sn.StatesToSave)
                        Context.SetState(node.NodeId, state.Key, state.Value);

            // Commit runs after every output pass, including the restoration pass made by the
            // constructor.
            Context.StateStore.Commit();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            LockerInstance.Unlock(Context.StateStore, Context.StateGroup);
        }
    }
}
