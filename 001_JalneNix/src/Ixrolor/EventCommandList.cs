/*
 * Holds a script's commands as a serialized list that callers can add to and enumerate in
 * insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// The commands of a script in playing order.
    /// </summary>
    [Serializable]
    public class EventCommandList : IEnumerable<EventCommand>
    {
        /// <summary>
        /// [SerializeReference] keeps each element's concrete command type, so derived commands
        /// survive serialization.
        /// </summary>
        [SerializeReference] private List<EventCommand> commands = new List<EventCommand>();

        public void Add(EventCommand command)
        {
            commands.Add(command);
        }

        public IEnumerator<EventCommand> GetEnumerator() => commands.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
