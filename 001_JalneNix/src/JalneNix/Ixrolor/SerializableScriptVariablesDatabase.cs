/*
 * MessagePack-serializable storage for event script variables: one variable store per script asset
 * id, each a dictionary of named values with per-key change listeners. Stores are created on first
 * request, and SetValue notifies the listeners of the key it writes.
 */
using System.Collections.Generic;
using MessagePack;
using Ixrolor;

namespace JalneNix.Ixrolor
{
    [MessagePackObject]
    public class SerializableScriptVariablesDatabase : IScriptVariablesDatabase
    {
        [Key(0)] public Dictionary<string, SerializableVariableStore> stores =
            new Dictionary<string, SerializableVariableStore>();

        [IgnoreMember]
        public IEnumerable<string> IdEntries => stores.Keys;

        /// <summary>
        /// Creates and registers an empty store for an unknown id, so later calls return the same
        /// instance.
        /// </summary>
        public IVariableStore GetStore(string scriptAssetId)
        {
            if (stores.ContainsKey(scriptAssetId))
            {
                return stores[scriptAssetId];
            }

            var store = new SerializableVariableStore();
            stores.Add(scriptAssetId, store);
            return store;
        }

        public bool HasKey(string scriptAssetId)
        {
            // A null id returns false instead of reaching the dictionary.
            return scriptAssetId != null && stores.ContainsKey(scriptAssetId);
        }
    }

    [MessagePackObject]
    public class SerializableVariableStore : IVariableStore
    {
        [Key(0)] public Dictionary<string, object> data = new Dictionary<string, object>();


        /// <summary>
        /// Listeners per key, held as untyped wrappers around the typed callbacks; only data
        /// carries a serialization key.
        /// </summary>
        private Dictionary<string, List<System.Action<object>>> onUpdatedActions =
            new Dictionary<string, List<System.Action<object>>>();

        [IgnoreMember]
        public IEnumerable<string> KeyEntries => data.Keys;

        public SubscriptionHandle SubscribeOnUpdated<T>(string key, System.Action<T> onUpdated)
        {
            if (!onUpdatedActions.ContainsKey(key))
            {
                onUpdatedActions.Add(key, new List<System.Action<object>>());
            }

            // Wraps the typed callback so it fits the untyped list; the returned handle removes
            // exactly this wrapper from its key's list.
            var onUpdatedObject = (System.Action<object>)delegate(object valueObject)
            {
                onUpdated.Invoke((T)valueObject);
            };
            onUpdatedActions[key].Add(onUpdatedObject);
            return new SubscriptionHandle(() => onUpdatedActions[key].Remove(onUpdatedObject));
        }

        /// <summary>
        /// Reads straight from the dictionary, so a missing key throws KeyNotFoundException; check
        /// HasKey first.
        /// </summary>
        public object GetValue(string key)
        {
            return data[key];
        }

        public T GetValue<T>(string key)
        {
            return (T)data[key];
        }

        /// <summary>
        /// Writes or overwrites the value, then calls each listener registered for this key with
        /// the new value.
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            if (data.ContainsKey(key))
            {
                data[key] = value;
            }
            else
            {
                data.Add(key, value);
            }

            if (onUpdatedActions.ContainsKey(key))
            {
                foreach (var action in onUpdatedActions[key])
                {
                    action.Invoke(value);
                }
            }
        }

        public bool HasKey(string key)
        {
            return data.ContainsKey(key);
        }

        public System.Type GetValueType(string key)
        {
            return this.GetValue(key).GetType();
        }
    }
}
