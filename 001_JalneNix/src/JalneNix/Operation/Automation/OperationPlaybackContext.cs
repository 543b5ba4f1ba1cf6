/*
 * State shared by one playback's commands: the target, the pending input for the next fixed step,
 * and the origin. World and script-local positions convert by subtracting or adding the origin;
 * for example, origin (3, 1) and a target at (5, 1) give local (2, 0).
 */
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    public class OperationPlaybackContext
    {
        public IOperatable Target { get; }
        public InputState Input { get; set; }
        private Vector2 Origin { get; }

        public OperationPlaybackContext(IOperatable target, InputState input, Vector2 origin)
        {
            Target = target;
            Input = input;
            Origin = origin;
        }

        public Vector2 TargetLocalPosition => GetLocalPosition(Target.Position);

        public Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return Origin + localPosition;
        }

        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return worldPosition - Origin;
        }
    }
}
