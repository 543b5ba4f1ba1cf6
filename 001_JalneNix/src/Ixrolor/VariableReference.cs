using System;
using UnityEngine;

namespace Ixrolor
{
    public enum VariableScope
    {
        Temporary,
        Event,
        Constant
    }

    /// <summary>
    /// A command field naming a temporary or event variable by key, or holding a constant.
    /// </summary>
    [Serializable]
    public abstract class VariableReference<T>
    {
        [SerializeField] private VariableScope scope;
        [SerializeField] private string key;
        [SerializeField] private T constant;

        /// <summary>
        /// Stores value under key in the named store; a constant cannot be written.
        /// </summary>
        public void SetValue(IVariableStoreContainer container, T value)
        {
            if (scope == VariableScope.Constant)
            {
                throw new InvalidOperationException("A constant variable reference cannot be written.");
            }

            GetStore(container).SetValue(key, value);
        }

        /// <summary>
        /// Sets value to the constant or the variable; leaves it unchanged, returning false, when
        /// the variable is absent or of another type.
        /// </summary>
        public bool Evaluate(IVariableStoreContainer container, ref T value)
        {
            if (scope == VariableScope.Constant)
            {
                value = constant;
                return true;
            }

            if (!GetStore(container).TryGetValue(key, out T stored)) return false;

            value = stored;
            return true;
        }

        private IVariableStore GetStore(IVariableStoreContainer container)
        {
            return scope == VariableScope.Temporary ? container.TemporaryVariables : container.EventVariables;
        }
    }

    [Serializable]
    public class BoolVariableReference : VariableReference<bool>
    {
    }

    [Serializable]
    public class IntVariableReference : VariableReference<int>
    {
    }
}
