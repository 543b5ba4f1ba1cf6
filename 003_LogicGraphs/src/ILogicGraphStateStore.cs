namespace LogicGraphs
{
    /// <summary>
    /// Keeps node states by group, node and key. Commit marks the end of one pass's writes.
    /// </summary>
    public interface ILogicGraphStateStore
    {
        void SetValue<T>(string group, string node, string key, T value);

        bool TryGetValue<T>(string group, string node, string key, out T value);

        void Commit();
    }
}
