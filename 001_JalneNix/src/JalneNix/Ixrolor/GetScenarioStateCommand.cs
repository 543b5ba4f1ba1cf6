/*
 * Parses the selected scenario phase and stores in destination whether it has been achieved.
 */
using Ixrolor;
using System;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "シナリオフェーズの取得")]
    public class GetScenarioStateCommand : EventCommand
    {
        [SerializeField]
        private BoolVariableReference destination;
        [SerializeField][ScenarioStateSelector]
        private string targetPhase;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            if(ScenarioState.TryParse(targetPhase, out ScenarioState state))
            {
                destination.SetValue(context, state.IsAchieved());
                handle.Complete();
            }
            else
            {
                // A phase string that cannot be parsed throws, and the handle is left uncompleted.
                throw new FormatException("ScenarioStateのパースに失敗しました");
            }
        }
    }
}
