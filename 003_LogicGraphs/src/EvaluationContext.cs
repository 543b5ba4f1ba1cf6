/*
 * Bundles the reference resolver, a state store and one state group for a single runner; SetState
 * and TryGetState forward to the store with that group filled in, so nodes address their saved
 * values only by node id and key.
 */
using UnityEngine;

namespace LogicGraphs
{
    public class EvaluationContext : IEvaluationContext
    {
        public EvaluationContext(IExposedPropertyTable resolver, ILogicGraphStateStore stateStore, string stateGroup)
        {
            Resolver = resolver;
            StateStore = stateStore;
            StateGroup = stateGroup;
        }

        public IExposedPropertyTable Resolver { get; }

        public void SetState<T>(string node, string key, T value) => StateStore.SetValue(StateGroup, node, key, value);

        public bool TryGetState<T>(string node, string key, out T value) =>
            StateStore.TryGetValue(StateGroup, node, key, out value);

        public ILogicGraphStateStore StateStore { get; }

        public string StateGroup { get; }
    }
}
