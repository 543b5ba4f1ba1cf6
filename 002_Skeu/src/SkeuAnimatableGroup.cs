/*
 * Extends an animatable element so that showing or hiding it also shows or hides each listed child
 * element. All of them start together and are awaited as one.
 */
using Cysharp.Threading.Tasks;
using Skeu.Utilities;
using UnityEngine;

namespace Skeu
{
    public class SkeuAnimatableGroup : SkeuAnimatableElement
    {
        [SerializeField]
        bool autoShow = false;

        [SerializeField]
        bool autoHide = false;

        [SerializeField]
        SkeuAnimatableElement[] children;

        protected override void Start()
        {
            // autoShow takes precedence over autoHide; with neither, the initial state applies.
            if (autoShow)
                ShowAsync().Forget();
            else if (autoHide)
                HideAsync().Forget();
            else
                base.Start();
        }

        public async override UniTask ShowAsync()
        {
            using (var factory = new CompositeUniTaskFactory())
            {
                // The group's own animations start first and run at the same time as the
                // children's. The returned task ends only when the slowest one finishes.
                factory.Add(base.ShowAsync());

                foreach (var child in children)
                    factory.Add(child.ShowAsync());

                await factory.WhenAll();
            }
        }

        /// <summary>
        /// Fire-and-forget form of ShowAsync, for callers that cannot await a UniTask.
        /// </summary>
        public void Show()
        {
            ShowAsync().Forget();
        }

        public async override UniTask HideAsync()
        {
            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(base.HideAsync());

                foreach (var child in children)
                    factory.Add(child.HideAsync());

                await factory.WhenAll();
            }
        }
    }
}
