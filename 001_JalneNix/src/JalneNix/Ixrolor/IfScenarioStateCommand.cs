/*
 * Picks one branch by scenario phase and runs its command list in the current context. The command
 * completes when that branch finishes, or at once if no branch matches.
 */
using Ixrolor;
using System;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "条件分岐（シナリオフェーズ）")]
    public class IfScenarioStateCommand : EventCommand
    {
        [SerializeField]
        private IfScenarioStateBifurcation[] bifurcations;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
            // The array is scanned from its end, so the last achieved bifurcation wins over
            // earlier ones. Labels that fail to parse are skipped.
            for(int i = bifurcations.Length - 1; i >= 0; i--)
            {
                var bifurcation = bifurcations[i];
                if(ScenarioState.TryParse(bifurcation.Label, out var state) && state.IsAchieved())
                {
                    EventScript script = new EventScript() { WaitForAllCommands = false, CommandList = bifurcations[i].CommandList };
                    context.InsertInherit(script, handle.Complete);
                    // Returning here means only one branch runs, and the inserted script completes
                    // the handle.
                    return;
                }
            }

            Debug.Log("[IfScenarioStateCommand] No bifurcations matched");
            handle.Complete();
        }
    }

    [Serializable]
    public class IfScenarioStateBifurcation
    {
        [SerializeField]
        [ScenarioStateSelector]
        private string label = "MS-A-c1-p0000";
        public string Label => label;

        [SerializeField]
        private EventCommandList commandList;
        public EventCommandList CommandList => commandList;
    }
}
