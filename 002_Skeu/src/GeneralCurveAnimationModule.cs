/*
 * Base for curve-driven animations. Execute checks the state against stateIn and starts
 * MoveToTarget toward rate 1 (in) or 0 (out). MoveToTarget steps CurrentRate along the matching
 * curve each frame and hands the rate, mapped into minValue..maxValue, to the subclass's
 * UpdateValue. A new move cancels the previous one through the shared CancellationTokenSource, so
 * only the latest move keeps writing. currentTarget holds the last requested end rate and
 * currentTask the running move, which adjustStart mode joins instead of restarting.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Skeu
{
    /// <summary>
    ///     General animation module using simple curves.
    /// </summary>
    /// <remarks>
    ///     If you define your animation benavior otherwise, you can create your own animation module without inheriting this.
    /// </remarks>
    public abstract class GeneralCurveAnimationModule : SkeuAnimationModule
    {
        [SerializeField]
        float durationIn = 0.2f;

        [SerializeField]
        AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f, 3f, 3f), new Keyframe(1f, 1f, 0f, 0f));

        [SerializeField]
        float durationOut = 0.2f;

        [SerializeField]
        AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f, 3f, 3f), new Keyframe(1f, 1f, 0f, 0f));

        [SerializeField]
        float localDelay = 0f;

        [SerializeField]
        StateTagEvaluator stateIn;

        /// <summary>
        /// Rate the module assumes before any animation has run; Initialize copies it into both
        /// CurrentRate and currentTarget.
        /// </summary>
        [SerializeField]
        float defaultRateValue = 1f;

        /// <summary>
        /// When set, Execute compares against currentTarget rather than CurrentRate and restarts
        /// from the opposite end (0 for in, 1 for out). inAnimation and outAnimation then decide
        /// whether that direction animates at all or only records the target.
        /// </summary>
        [SerializeField]
        bool adjustStart = false;

        [SerializeField]
        bool inAnimation = false;

        [SerializeField]
        bool outAnimation = false;

        [SerializeField]
        bool debug;

        [SerializeField]
        float minValue = 0f;

        [SerializeField]
        float maxValue = 1;

        CancellationTokenSource cancel;
        UniTask currentTask;
        float currentTarget;

        bool isInitialized;

        float CurrentRate { get; set; }

        protected virtual void Start()
        {
            Initialize();
        }

        protected virtual void Reset()
        {
        }

        void Initialize()
        {
            // The guard makes repeated calls harmless, so an Execute that arrives before Start
            // still finds defaultRateValue set up.
            if (isInitialized)
                return;

            isInitialized = true;
            CurrentRate = defaultRateValue;

            currentTarget = CurrentRate;
        }

        protected abstract void UpdateValue(float t);
        
        public override async UniTask Execute(StateTag state, float delay = 0)
        {
            Initialize();

            if (stateIn.Evaluate(state))
            {
                if (debug)
                    Debug.Log("Evaluation: In", this);

                if (adjustStart)
                {
                    if (!inAnimation)
                    {
                        currentTarget = 1f;
                        return;
                    }

                    if (debug)
                        Debug.Log(currentTarget);

                    if (currentTarget == 1f)
                    {
                        await currentTask;
                    }
                    else
                    {
                        currentTarget = 1f;
                        // Forcing the rate to 0 makes the move run the full in-curve from its
                        // start instead of from a partial value.
                        CurrentRate = 0f;

                        cancel?.Cancel();
                        cancel = new CancellationTokenSource();
                        currentTask = MoveToTarget(1f, delay + localDelay, cancel.Token).Preserve();
                        await currentTask;
                    }
                }
                else
                {
                    // Cancelling comes before the early return, so a running out-move stops even
                    // when the rate already reads 1.
                    cancel?.Cancel();

                    if (CurrentRate == 1f)
                        return;

                    cancel = new CancellationTokenSource();
                    currentTask = MoveToTarget(1f, delay + localDelay, cancel.Token).Preserve();
                    await currentTask;
                }
            }
            else
            {
                if (debug)
                    Debug.Log("Evaluation: out", this);

                if (adjustStart)
                {
                    if (!outAnimation)
                    {
                        currentTarget = 0f;
                        return;
                    }

                    if (currentTarget == 0f)
                    {
                        await currentTask;
                    }
                    else
                    {
                        currentTarget = 0f;
                        CurrentRate = 1f;
                        cancel?.Cancel();
                        cancel = new CancellationTokenSource();
                        currentTask = MoveToTarget(0f, delay + localDelay, cancel.Token).Preserve();
                        await currentTask;
                    }
                }
                else
                {
                    cancel?.Cancel();

                    if (CurrentRate == 0f)
                        return;

                    cancel = new CancellationTokenSource();
                    currentTask = MoveToTarget(0f, delay + localDelay, cancel.Token).Preserve();
                    await currentTask;
                }
            }
        }

        async UniTask MoveToTarget(float target, float delay, CancellationToken ct)
        {
            // Direction picks the timing: a move that rises toward target uses the in pair,
            // otherwise the out pair. For example, CurrentRate 0.3 with target 0 takes durationOut
            // and curveOut.
            var duration = target - CurrentRate > 0 ? durationIn : durationOut;
            var curve = target - CurrentRate > 0 ? curveIn : curveOut;

            var startValue = CurrentRate;

            UpdateValue(ScaleRateToActualValue(startValue));

            await UniTask
                  .Delay(System.TimeSpan.FromSeconds(delay), UpdateMode == SkeuAnimationModuleUpdateMode.Unscaled,
                         cancellationToken: ct)
                  .SuppressCancellationThrow();

            // SuppressCancellationThrow turns a cancelled delay into a normal return, so the token
            // is checked here instead of catching an exception.
            if (ct.IsCancellationRequested)
                return;

            var timer = 0f;
            while (timer < duration)
            {
                // t is the normalised elapsed time in [0,1). The curve reshapes it and Lerp maps
                // it between startValue and target: for example, start 0.5, target 1 and c 0.4
                // give 0.7.
                var t = timer / duration;
                var c = curve.Evaluate(t);

                var newValue = Mathf.Lerp(startValue, target, c);
                CurrentRate = newValue;
                UpdateValue(ScaleRateToActualValue(newValue));

                await UniTask.Yield();
                if (ct.IsCancellationRequested)
                    return;

                // Time advances after the yield in the module's chosen scale. With a duration of 0
                // the loop is skipped entirely.
                timer += SelfDeltaTime;
            }

            // The loop exits before t reaches 1, so the exact target is written last to land on
            // the end value.
            CurrentRate = target;
            UpdateValue(ScaleRateToActualValue(target));
        }

        float ScaleRateToActualValue(float rate)
        {
            // Mathf.Lerp clamps the rate to 0..1 and maps it onto minValue..maxValue; for example,
            // rate 0.25 with min 0.2 and max 0.8 gives 0.35.
            return Mathf.Lerp(minValue, maxValue, rate);
        }
    }
}
