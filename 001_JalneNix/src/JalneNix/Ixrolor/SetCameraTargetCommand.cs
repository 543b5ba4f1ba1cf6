/*
 * Event command that points the camera manager's override target at a resolved Transform with the
 * configured damping, or resets the override when nothing resolves. It completes in the same call.
 */
using Ixrolor;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "カメラターゲットの設定")]
    public class SetCameraTargetCommand : EventCommand
    {
        [SerializeField]
        private ExposedReference<Transform> target;
        
        [SerializeField]
        private float damping = .2f;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var cameras = SubsystemManager.GetSystem<CameraManager>();
            var targetValue = target.Resolve(context.ReferenceResolver);
            // Unity's bool conversion is false for both null and destroyed objects, so either case
            // resets the override.
            if (targetValue)
            {
                cameras.SetOverrideTarget(targetValue, damping);
            }
            else
            {
                cameras.ResetOverrideTarget();
            }

            handle.Complete();
        }
    }
}
