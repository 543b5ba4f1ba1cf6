/*
 * Presses one act button for a single frame of script playback.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public class ActCommand : OperationCommand
    {
        [SerializeField] private ActButtonType button;

        public override async UniTask Do(OperationPlaybackContext context)
        {
            var input = context.Input;

            switch (button)
            {
                case ActButtonType.Act1:
                    input.Act1 = true;
                    break;
                case ActButtonType.Act2:
                    input.Act2 = true;
                    break;
                case ActButtonType.Act3:
                    input.Act3 = true;
                    break;
                default:
                    // An unhandled button value aborts the command and therefore the playback.
                    throw new ArgumentOutOfRangeException();
            }

            // Written back to the context, where OperationPlayer's fixed-step loop hands the input
            // to the target and then clears it.
            context.Input = input;
            // Waits one frame so the next command starts after the press is recorded.
            await UniTask.Yield();
        }
    }
}
