/*
 * Slows the game while nested commands run. It sets TimeManager's DefaultTimeScale, awaits the
 * nested list, then resets the scale to 1 and completes the handle. Execute returns at once, and
 * the handle completes later from the async path.
 */
using Ixrolor;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "スローモーション")]
    public class BulletTimeCommand : EventCommand
    {
        [SerializeField] private bool manipulateOnStart = true;
        [SerializeField] private bool revertOnEnd = true;
        [SerializeField] private float timeScale = .2f;

        [SerializeField] private EventCommandList nestedCommands;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            ExecuteAsync(context, handle).Forget();
        }

        private async UniTaskVoid ExecuteAsync(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var timeManager = SubsystemManager.GetSystem<TimeManager>();
            if (manipulateOnStart)
            {
                timeManager.DefaultTimeScale = timeScale;
            }

            await PlayNestedCommands(context);


            if (revertOnEnd)
            {
                // The scale is reset to 1, not to the value it had before the command started.
                timeManager.DefaultTimeScale = 1f;
            }

            handle.Complete();

        }

        /// <summary>
        /// Bridges the callback from InsertInherit into an awaitable task; TrySetResult tolerates
        /// the callback firing more than once.
        /// </summary>
        private UniTask PlayNestedCommands(EventExecutionContext context)
        {
            var cs = new UniTaskCompletionSource();
            EventScript s = new EventScript();
            s.CommandList = nestedCommands;
            s.WaitForAllCommands = false;

            context.InsertInherit(s, () => cs.TrySetResult());

            return cs.Task;
        }
    }
}
