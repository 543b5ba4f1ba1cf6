using System.Collections.Generic;

namespace LogicGraphs
{
    /// <summary>
    /// In-memory store shared by hosts that set no other store. Values live until the process ends.
    /// </summary>
    public class StandardStateStore : ILogicGraphStateStore
    {
        public static StandardStateStore Instance { get; } = new StandardStateStore();

        private readonly Dictionary<(string, string, string), object> values = new Dictionary<(string, string, string), object>();

        public void SetValue<T>(string group, string node, string key, T value) => values[(group, node, key)] = value;

        /// <summary>
        /// A missing key or a value of another type gives false and default.
        /// </summary>
        public bool TryGetValue<T>(string group, string node, string key, out T value)
        {
            if (values.TryGetValue((group, node, key), out var v) && v is T t)
            {
                value = t;
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Nothing to flush: values are kept as they are set.
        /// </summary>
        public void Commit()
        {
        }
    }
}
