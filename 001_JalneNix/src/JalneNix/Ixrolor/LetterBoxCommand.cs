/*
 * Shows the letterbox, runs the nested commands, then hides the letterbox, chaining each stage
 * from the completion of the previous one. The same transition and duration are used for both
 * showing and hiding. The handle completes only after the hide finishes.
 */
using Ixrolor;
using static JalneNix.EventSystem.Letterbox;
using UnityEngine;
using UniRx;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "レターボックス")]
    public class LetterBoxCommand : EventCommand
    {
        [SerializeField] private LetterboxTransition transition = LetterboxTransition.Grow;
        [SerializeField] private float duration = 0.2f;

        [SerializeField] private EventCommandList nestedCommands;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var mindscape = context.GetModule<JalneNixModule>();
            if (!mindscape)
            {
                throw new System.NullReferenceException();
            }
            mindscape.LetterBox.Show(transition, duration).Subscribe(_ =>
            {
            }, () =>
            {
                EventScript s = new EventScript();
                s.CommandList = nestedCommands;
                // Unlike the branch commands, this nested script is inserted with
                // WaitForAllCommands set to true.
                s.WaitForAllCommands = true;

                context.InsertInherit(s, () =>
                {
                    mindscape.LetterBox.Hide(transition, duration).Subscribe(_ =>
                    {
                    }, handle.Complete);
                });
            });
        }
    }
}
