/*
 * Keeps values in a dictionary by key, plus a subscriber list per key that SetValue calls with the
 * new value. Subscribing wraps the typed callback in an untyped one and returns a handle that
 * removes it.
 */
using System;
using System.Collections.Generic;

namespace Ixrolor
{
    /// <summary>
    /// An in-memory store, e.g. for temporary variables.
    /// </summary>
    public class RegularVariableStore : IVariableStore
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly Dictionary<string, List<Action<object>>> subscribers =
            new Dictionary<string, List<Action<object>>>();

        public IEnumerable<string> KeyEntries => data.Keys;

        public SubscriptionHandle SubscribeOnUpdated<T>(string key, Action<T> onUpdated)
        {
            if (!subscribers.TryGetValue(key, out var list))
            {
                list = new List<Action<object>>();
                subscribers.Add(key, list);
            }

            // The cast to T runs on every update, so setting a value of another type for this key
            // throws InvalidCastException inside SetValue.
            Action<object> subscriber = value => onUpdated((T)value);
            list.Add(subscriber);
            return new SubscriptionHandle(() => list.Remove(subscriber));
        }

        public object GetValue(string key)
        {
            return data[key];
        }

        public T GetValue<T>(string key)
        {
            return (T)data[key];
        }

        /// <summary>
        /// Subscribers of key run after the value is stored, in subscription order.
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            data[key] = value;

            if (subscribers.TryGetValue(key, out var list))
            {
                // Looping over a copy lets a subscriber dispose its handle or subscribe again
                // during the call without breaking the loop.
                foreach (var subscriber in list.ToArray())
                {
                    subscriber(value);
                }
            }
        }

        public bool HasKey(string key)
        {
            return data.ContainsKey(key);
        }

        public Type GetValueType(string key)
        {
            // A stored null makes GetType throw NullReferenceException; an absent key throws
            // KeyNotFoundException.
            return data[key].GetType();
        }
    }
}
