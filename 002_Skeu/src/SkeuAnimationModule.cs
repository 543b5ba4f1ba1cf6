/*
 * Base for animation modules that an animatable element runs with its current state. It supplies
 * the update mode, which decides whether timing follows scaled or unscaled game time.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Skeu
{
    public abstract class SkeuAnimationModule : MonoBehaviour
    {
        [SerializeField]
        SkeuAnimationModuleUpdateMode updateMode;

        public abstract UniTask Execute(StateTag tag, float delay = 0f);

        protected SkeuAnimationModuleUpdateMode UpdateMode => updateMode;

        /// <summary>
        /// Elements skip modules on inactive GameObjects unless this returns true.
        /// </summary>
        public virtual bool IgnoreActiveState { get; } = false;

        /// <summary>
        /// An update mode value outside the two defined ones throws when the time is read.
        /// </summary>
        protected float SelfTime =>
            updateMode switch
            {
                SkeuAnimationModuleUpdateMode.Scaled    => Time.time,
                SkeuAnimationModuleUpdateMode.Unscaled  => Time.unscaledTime,
                _                                             => throw new ArgumentOutOfRangeException()
            };
        protected float SelfDeltaTime =>
            updateMode switch
            {
                SkeuAnimationModuleUpdateMode.Scaled   => Time.deltaTime,
                SkeuAnimationModuleUpdateMode.Unscaled => Time.unscaledDeltaTime,
                _                                             => throw new ArgumentOutOfRangeException()
            };
    }
}
