/*
 * Event command that parses targetState and writes the result into the in-game-context source the
 * parsed state belongs to. With forwardOnly set, it writes only when the new state is greater than
 * the current one. If that comparison throws, it logs a warning and skips the write. An
 * unparseable string throws FormatException without completing the handle.
 */
using System;
using Ixrolor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "シナリオフェーズの設定")]
    public class SetScenarioStateCommand : EventCommand
    {
        [SerializeField, ScenarioStateSelector]
        private string targetState;
        [SerializeField]
        private bool forwardOnly = true;
        
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            if (ScenarioState.TryParse(targetState, out var state))
            {
                if (forwardOnly)
                {
                    try
                    {
                        // Equal or earlier states are skipped; for example, setting the current
                        // state again changes nothing.
                        if (state <= state.SourceInGameContext)
                        {
                            handle.Complete();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        Debug.LogWarning("SetScenarioStateCommand: forwardOnlyが指定されましたが、ScenarioStateの比較が行えないため、代入処理を実行しません。");
                        handle.Complete();
                        return;
                    }
                }

                // Reached only when forwardOnly is off or the state is strictly ahead.
                state.SourceInGameContext.SetValue(state);
                handle.Complete();
            }
            else
            {
                throw new FormatException("ScenarioStateがパースできません");
            }
        }
    }
}
