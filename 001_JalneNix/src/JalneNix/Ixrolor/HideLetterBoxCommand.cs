/*
 * Hides the letterbox through the JalneNixModule of the context, using the given transition and
 * duration.
 */
using Ixrolor;
using static JalneNix.EventSystem.Letterbox;
using UnityEngine;
using UniRx;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "レターボックスを隠す")]
    public class HideLetterBoxCommand : EventCommand
    {
        [SerializeField] private LetterboxTransition transition;
        [SerializeField] private float duration;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var mindscape = context.GetModule<JalneNixModule>();
            // A missing JalneNixModule throws rather than leaving the handle open.
            if (!mindscape)
            {
                throw new System.NullReferenceException();
            }
            // onNext is ignored; the command finishes when the hide observable completes.
            mindscape.LetterBox.Hide(transition, duration).Subscribe(_ =>
            {}, handle.Complete);
        }

    }
}
