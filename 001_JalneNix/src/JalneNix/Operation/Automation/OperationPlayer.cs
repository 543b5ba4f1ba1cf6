/*
 * Runs one script once against a target. Commands run in order on the shared context, while a
 * background loop copies the context's pending input into an OperationInput each fixed step,
 * clears it, and passes it to the target's Operate. Commands therefore have to rewrite input every
 * frame to hold a button or axis.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    public class OperationPlayer : ILoggerSubject
    {
        public bool IsPlaying { get; private set; }
        public bool IsPlayed { get; private set; }
        private OperationPlaybackContext CurrentContext { get; set; }
        private OperationInput Input { get; } = new OperationInput();

        public string LoggerName => "OperationPlayer";

        public OperationPlayer(OperationScript script, IOperatable target, Vector2 origin)
        {
            Script = script;
            CurrentContext = new OperationPlaybackContext(target, new InputState(), origin);
        }

        private OperationScript Script { get; }

        public async UniTask Play()
        {
            // IsPlayed never resets, so a second Play on the same instance throws.
            if (IsPlaying || IsPlayed)
                throw new InvalidOperationException();

            IsPlaying = true;
            IsPlayed = true;
            this.Log("Start.");

            await UniTask.Yield();

            var cancelUpdateLoop = new CancellationTokenSource();
            UpdateLoop(cancelUpdateLoop.Token).Forget();

            try
            {
                foreach (var command in Script.Commands)
                {
                    await command.Do(CurrentContext);
                }
            }
            finally
            {
                IsPlaying = false;
                // Nulling the context before cancelling makes any remaining loop iteration skip
                // instead of operating the target.
                CurrentContext = null;
                cancelUpdateLoop.Cancel();

                this.Log("End.");
            }
        }

        private async UniTaskVoid UpdateLoop(CancellationToken ct)
        {
            while (true)
            {
                await UniTask.Yield(PlayerLoopTiming.FixedUpdate, ct);

                if (CurrentContext == null)
                    continue;

                Input.UpdateInput(CurrentContext.Input);
                // Clearing here makes a press written once by a command last a single fixed step.
                CurrentContext.Input = new InputState();

                if (!IsPlaying)
                    continue;

                CurrentContext.Target.Operate(Input);
            }
        }
    }
}
