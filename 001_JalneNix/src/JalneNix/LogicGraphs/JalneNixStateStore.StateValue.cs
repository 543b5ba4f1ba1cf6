using MessagePack;

namespace JalneNix.LogicGraphs
{
    public partial class JalneNixStateStore
    {
        /// <summary>
        /// A stored state value; the union keys tag its type in saved data, so keep them fixed.
        /// </summary>
        [Union(0, typeof(StateValueBool))]
        [Union(1, typeof(StateValueInt))]
        [Union(2, typeof(StateValueFloat))]
        [Union(3, typeof(StateValueString))]
        public interface IStateValue
        {
        }
    }
}
