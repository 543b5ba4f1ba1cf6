/*
 * Shows a dialog menu built from the labels of the bifurcations, in array order. When the player
 * picks one, the bifurcation at the same index has its command list inserted into the running
 * context. The handle completes only when that inserted script finishes.
 */
using Ixrolor;
using System.Linq;
using Ixrolor.Dialog;
using UnityEngine;
using System;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "選択肢の表示 (ORLL)")]
    public class DialogShowMenuCommand : EventCommand
    {
        [SerializeField] private DialogMenuBifurcation[] bifurcations;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var session = context.GetModule<DialogModule>();

            // A missing DialogModule raises an error and returns without completing the handle.
            if (session == null)
            {
                context.RaiseError(new ScriptExecutionException("DialogSessionが登録されていません。"));
                return;
            }

            var settings = new DialogShowMenuSettings(bifurcations.Select(b => b.Label).ToArray());
            session.ShowMenu(settings, index =>
            {

                var script = new EventScript() { WaitForAllCommands = false, CommandList = bifurcations[index].CommandList };
                context.InsertInherit(script, handle.Complete);
            });
        }
    }

    [Serializable]
    public class DialogMenuBifurcation
    {
        [SerializeField] private ORLL.Unity.LocalizedString label;
        /// <summary>
        /// The localized text is fetched again on every read.
        /// </summary>
        public string Label => label.GetTextOneTime("");

        [SerializeField] private EventCommandList commandList;
        public EventCommandList CommandList => commandList;
    }
}
