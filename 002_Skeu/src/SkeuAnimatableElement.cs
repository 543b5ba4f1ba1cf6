/*
 * Holds a StateTag for a UI element. Whenever ShowAsync or HideAsync changes it, the element
 * notifies ISkeuStateEventHandler components on the same GameObject and runs its assigned
 * animation modules with that state, completing when they all finish.
 */
using Cysharp.Threading.Tasks;
using Skeu.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Skeu
{
    public class SkeuAnimatableElement : MonoBehaviour
    {
        [SerializeField]
        SkeuAnimationModule[] animations;

        protected StateTag state = new StateTag();

        public IReadOnlyStateTag State => state;

        protected virtual void Start()
        {
            // If a show or hide already ran before Start, the initial pass is skipped so it does
            // not replay over that state.
            if (!animationUpdated)
            {
                UpdateAnimationAsync().Forget();
            }
        }

        public virtual async UniTask ShowAsync()
        {
            state.SetTag("Visibility", "Show");
            await UpdateAnimationAsync();
        }

        public virtual async UniTask HideAsync()
        {
            state.SetTag("Visibility", "Hidden");
            await UpdateAnimationAsync();
        }

        bool animationUpdated;

        protected async UniTask UpdateAnimationAsync(float delay = 0f)
        {
            animationUpdated = true;
            ExecuteEvents.Execute<ISkeuStateEventHandler>(gameObject, null, Functor);

            using (var factory = new CompositeUniTaskFactory())
            {
                foreach (var animation in animations)
                {
                    if (!animation)
                        continue;

                    // Modules on inactive objects are skipped unless they opt out, as
                    // SwitchActiveState does so that it can re-enable its own object.
                    if (animation.IgnoreActiveState || animation.isActiveAndEnabled)
                        factory.Add(animation.Execute(state, delay));
                }

                await factory.WhenAll();
            }
        }

        void Functor(ISkeuStateEventHandler handler, UnityEngine.EventSystems.BaseEventData eventdata)
        {
            handler.OnStateUpdated(state);
        }
    }
}
