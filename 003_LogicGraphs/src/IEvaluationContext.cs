using UnityEngine;

namespace LogicGraphs
{
    /// <summary>
    /// What a node sees during a pass: the scene reference resolver and its own state slots.
    /// </summary>
    public interface IEvaluationContext
    {
        IExposedPropertyTable Resolver { get; }

        void SetState<T>(string node, string key, T value);

        bool TryGetState<T>(string node, string key, out T value);
    }
}
