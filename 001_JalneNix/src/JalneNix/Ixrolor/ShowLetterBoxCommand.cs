/*
 * Event command that shows the letterbox through the context's JalneNixModule, using the
 * configured transition and duration. The handle completes when the returned observable completes.
 */
using System;
using Ixrolor;
using JalneNix;
using static JalneNix.EventSystem.Letterbox;
using UnityEngine;
using UniRx;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "レターボックスを表示")]
    public class ShowLetterBoxCommand : EventCommand
    {
        [SerializeField]
        private LetterboxTransition transition;

        [SerializeField]
        private float duration;
        
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var ovm = context.GetModule<JalneNixModule>();
            // A missing JalneNixModule throws before anything is shown.
            if (!ovm) throw new NullReferenceException();

            // handle.Complete is passed as the completion callback, so emitted values are ignored
            // and the command ends only when the sequence completes.
            ovm.LetterBox.Show(transition, duration).Subscribe(_ => {}, handle.Complete);
        }
    }
}
