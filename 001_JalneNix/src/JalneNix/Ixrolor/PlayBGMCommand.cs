/*
 * Event command that sets BGM on either the area or the event layer of the BGM system, runs its
 * nested command list, and optionally clears that layer again. The steps run in a fixed order: set
 * BGM, await the nested commands, clear if stopOnEnd is set, then complete the handle. Because of
 * that order, the event does not move on until the nested commands have finished and the music
 * change has been undone.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Ixrolor;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "BGMの再生")]
    public class PlayBGMCommand : EventCommand
    {
        [SerializeField]
        private bool stopOnEnd = true;

        [SerializeField]
        private BGMLayer bgmLayer = BGMLayer.Event;

        [SerializeField]
        private AK.Wwise.State stBgm;

        [SerializeField]
        private BGMLayerPostBehavior postBehavior = BGMLayerPostBehavior.ClearOverrideAndUpdate;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            ExecuteAsync(context, handle).Forget();
        }

        private async UniTaskVoid ExecuteAsync(EventExecutionContext context, CommandExecutionHandle handle)
        {
            // An invalid Wwise state is passed as null, which is the same value used later to
            // clear the layer.
            var state = stBgm.IsValid() ? stBgm : null;
            
            SetBgm(bgmLayer, state, postBehavior);
            await PlayNestedCommands(context);

            if (stopOnEnd)
            {
                // Clearing uses the same layer and post behavior as the initial set.
                SetBgm(bgmLayer, null, postBehavior);
            }
            
            handle.Complete();
        }

        /// <summary>
        /// Maps the private enum onto the generic layer type that BGMSystem.SetBGM expects; any
        /// value other than Area or Event throws.
        /// </summary>
        private static void SetBgm(BGMLayer layer, AK.Wwise.State bgmState, BGMLayerPostBehavior postBehavior)
        {
            switch (layer)
            {
                case BGMLayer.Area:
                    SubsystemManager.GetSystem<BGMSystem>().SetBGM<AreaBGMLayer>(bgmState, postBehavior);
                    break;
                case BGMLayer.Event:
                    SubsystemManager.GetSystem<BGMSystem>().SetBGM<EventBGMLayer>(bgmState, postBehavior);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(layer), layer, null);
            }
        }

        [SerializeField]
        private EventCommandList nestedCommands;

        private UniTask PlayNestedCommands(EventExecutionContext context)
        {
            // The completion source turns the InsertInherit callback into an awaitable task;
            // TrySetResult ignores any repeated calls.
            var cs = new UniTaskCompletionSource();

            var script = new EventScript()
            {
                CommandList = nestedCommands,
                WaitForAllCommands = false
            };

            context.InsertInherit(script, () => cs.TrySetResult());

            return cs.Task;
        }

        private enum BGMLayer
        {
            Area,
            Event
        }
    }
}
