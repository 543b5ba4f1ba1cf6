/*
 * Adds HP to the player in the save system's game context, but only while MainSystem.Instance
 * exists.
 */
using Ixrolor;
using JalneNix.ItemSystem;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "HP")]
    public class HPCommand : EventCommand
    {
        [SerializeField] private bool max;
        [SerializeField] private int valueToAdd;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
            if(MainSystem.Instance)
            {
                int value = valueToAdd;
                if(max)
                {
                    // With max set, the player's max HP is added to the current HP, not assigned
                    // to it.
                    value = saveSystem.GameContext.s_PlayerInfo.PlayerMaxHP;
                }
                saveSystem.GameContext.s_PlayerInfo.PlayerHP += value;
            }

            // The handle completes even when MainSystem is absent and nothing changed.
            handle.Complete();
        }
    }
}
