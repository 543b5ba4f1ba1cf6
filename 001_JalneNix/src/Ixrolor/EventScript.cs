using System;
using UnityEngine;

namespace Ixrolor
{
    [Serializable]
    public class EventScript
    {
        [SerializeField] private EventCommandList commandList = new EventCommandList();

        /// <summary>
        /// Kept for the callers and assets that set it. Commands always run one after another,
        /// each starting when the previous one's handle completes, so the script ends after every
        /// command has completed whatever this says.
        /// </summary>
        [SerializeField] private bool waitForAllCommands = true;

        public EventCommandList CommandList
        {
            get => commandList;
            set => commandList = value;
        }

        public bool WaitForAllCommands
        {
            get => waitForAllCommands;
            set => waitForAllCommands = value;
        }
    }
}
