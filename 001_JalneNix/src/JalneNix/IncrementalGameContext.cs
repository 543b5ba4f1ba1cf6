/*
 * Holds named boolean flags in one dictionary serialized by MessagePack under key 0. The
 * parameterless constructor starts the dictionary empty.
 */
using System.Collections.Generic;
using MessagePack;

namespace JalneNix {
    [MessagePackObject]
    public class IncrementalGameContext
    {
        [SerializationConstructor]
        public IncrementalGameContext(Dictionary<string, bool> boolVariables)
        {
            BoolVariables = boolVariables;
        }

        public IncrementalGameContext() : this(new())
        {
            
        }

        [Key(0)]
        public Dictionary<string, bool> BoolVariables { get; }
    }
}
