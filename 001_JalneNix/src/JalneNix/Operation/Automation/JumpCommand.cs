/*
 * Holds Jump for power seconds without blocking the script: Do starts the loop in the background
 * and returns at once.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public class JumpCommand : OperationCommand
    {
        [SerializeField] private float power = .5f;

        public override async UniTask Do(OperationPlaybackContext context)
        {
            InternalJump(context).Forget();
        }

        async UniTaskVoid InternalJump(OperationPlaybackContext context)
        {
            float timer = 0f;

            while (timer < power)
            {
                // Jump is set again every frame because the player clears context input each fixed
                // step; power 0.5 at 60 fps is about 30 frames.
                var input = context.Input;

                input.Jump = true;

                context.Input = input;

                await UniTask.Yield();

                timer += Time.deltaTime;
            }
        }
    }
}
