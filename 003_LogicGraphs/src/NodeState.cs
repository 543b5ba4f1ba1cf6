/*
 * A named bool whose key identifies it among a node's saved states and whose value starts at the
 * given default.
 */
namespace LogicGraphs
{
    public class NodeState
    {
        public NodeState(string key, bool defaultValue = false)
        {
            Key = key;
            Value = defaultValue;
        }

        public string Key { get; }

        public bool Value { get; set; }
    }
}
