/*
 * Read-only view of a state's tag map, keyed by group name.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Skeu
{
    public interface IReadOnlyStateTag
    {
        IReadOnlyDictionary<string, string> Tags { get; }
    }
}
