/*
 * Pushes the target along the enabled axes toward destination, which is given relative to the
 * context origin, until the target reaches or passes it.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public class MoveCommand : OperationCommand
    {
        [SerializeField] private Vector2 destination = Vector2.right;
        [SerializeField] private bool horizontal = true;
        [SerializeField] private bool vertical = false;

        public override async UniTask Do(OperationPlaybackContext context)
        {
            var origin = context.TargetLocalPosition;
            var direction = destination - origin;

            // The travel direction is fixed from the start position, and an axis counts as arrived
            // once the remaining offset's sign flips or reaches zero. For example, going from x 0
            // to 2, input +1 is held until x reaches 2.
            bool horizontalSign = direction.x > 0;
            bool verticalSign = direction.y > 0;

            while (true)
            {
                var deltaPosition = destination - context.TargetLocalPosition;

                bool horizontalArrived = !(horizontal && ((deltaPosition.x > 0) == horizontalSign));
                bool verticalArrived = !(vertical && ((deltaPosition.y > 0) == verticalSign));

                if (horizontalArrived && verticalArrived) break;

                // Disabled or arrived axes send 0; the others send full input of 1 or -1.
                var horizontalInput = !horizontalArrived ? (horizontalSign ? 1 : -1) : 0;
                var verticalInput = !verticalArrived ? (verticalSign ? 1 : -1) : 0;

                var input = context.Input;

                input.Horizontal = horizontalInput;
                input.Vertical = verticalInput;

                context.Input = input;

                await UniTask.Yield();
            }
        }
    }
}
