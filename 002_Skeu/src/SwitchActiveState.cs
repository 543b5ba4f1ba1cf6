/*
 * Turns its own GameObject on or off, optionally after a delay, to match whether the state
 * satisfies stateIn. By default, stateIn requires the Visibility group to hold Show.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Skeu
{
    public class SwitchActiveState : SkeuAnimationModule
    {
        CancellationTokenSource cancel;

        [SerializeField]
        StateTagEvaluator stateIn = new StateTagEvaluator(
            StateTagOperatorType.And,
            new StateTagCondition[]
            {
                new StateTagCondition()
                {
                    group = "Visibility",
                    tag = "Show",
                    invert = false
                }
            });

        /// <summary>
        /// Returning true lets elements run this module even while its GameObject is inactive,
        /// which is what allows it to reactivate the object.
        /// </summary>
        public override bool IgnoreActiveState => true;

        public override async UniTask Execute(StateTag tag, float delay = 0f)
        {
            // Cancelling first drops any delayed switch still waiting, so only the latest state is
            // applied.
            cancel?.Cancel();

            var active = stateIn.Evaluate(tag);

            if (gameObject.activeSelf != active)
            {
                cancel = new CancellationTokenSource();

                var ct = cancel.Token;
                if (delay > 0f)
                {
                    if (await UniTask
                          .Delay(TimeSpan.FromSeconds(delay),
                                 UpdateMode == SkeuAnimationModuleUpdateMode.Unscaled,
                                 cancellationToken: ct).SuppressCancellationThrow())
                        return;
                }

                gameObject.SetActive(active);
            }
        }
    }
}
