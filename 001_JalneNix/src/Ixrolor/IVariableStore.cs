using System;
using System.Collections.Generic;

namespace Ixrolor
{
    /// <summary>
    /// Named values of any type. GetValue throws for an absent key.
    /// </summary>
    public interface IVariableStore
    {
        IEnumerable<string> KeyEntries { get; }

        /// <summary>
        /// onUpdated runs after each SetValue of key, until the handle is disposed.
        /// </summary>
        SubscriptionHandle SubscribeOnUpdated<T>(string key, Action<T> onUpdated);

        object GetValue(string key);
        T GetValue<T>(string key);
        void SetValue<T>(string key, T value);
        bool HasKey(string key);
        Type GetValueType(string key);
    }
}
