/*
 * Shakes the camera through the InteractionEffectSpawner singleton with the serialized gain, so
 * the default of 10 gives an amplitude of 20 with the impact sound, then completes at once.
 */
using Ixrolor;
using UnityEngine;
using JalneNix.Interaction;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "カメラシェイク")]
    public class CameraShakeCommand : EventCommand
    {
        [SerializeField] private float gain = 10f;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {

            InteractionEffectSpawner.Instance.ShakeCamera(gain);

            handle.Complete();
        }
    }
}
