/*
 * A Selectable that belongs to a SkeuMenuGroup. It registers with its host group and turns group
 * commands into StateTag changes under the groups Basic, Visibility, Focusing and Selection. Each
 * change goes through UpdateAnimationAsync, which sends the state to ISkeuStateEventHandler
 * components and runs every assigned animation module in parallel. Initialize runs lazily from
 * each entry point, because the group may call in before this item's Start. Submit fans out to a
 * UnityEvent, an observable, event handlers and an override hook.
 */
using System;
using System.Collections.Generic;
using Skeu.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Skeu
{
    public class SkeuMenuItem : Selectable
    {
        /// <summary>
        /// When no host is assigned, lets Initialize use the nearest SkeuMenuGroup on this object
        /// or its parents.
        /// </summary>
        [SerializeField]
        private bool autoFindParentMenuGroupIfNeeded;
        
        [SerializeField]
        private SkeuMenuGroup hostMenuGroup;

        [SerializeField]
        private List<SkeuAnimationModule> animations;

        [SerializeField]
        private UnityEvent onFocused;

        [SerializeField]
        private UnityEvent onSubmit;

        private Subject<Unit> onSubmitSubject = new Subject<Unit>();
        private StateTag state = new StateTag();

        /// <summary>
        /// Set only after AddMenuItem succeeds, so OnDestroy removes the item only from a group
        /// that holds it.
        /// </summary>
        private bool isRegisteredToMenuGroup;

        public IObservable<Unit> OnSubmitObservable => onSubmitSubject;

        private bool isInitialized { get; set; }

        public SkeuMenuGroup HostMenuGroup
        {
            get => hostMenuGroup;
            set => hostMenuGroup = value;
        }

        /// <summary>
        /// Registration happens only in play mode.
        /// </summary>
        protected override void Start()
        {
            if (!Application.isPlaying)
                return;
            Initialize();
        }

        /// <summary>
        /// isInitialized is set before AddMenuItem, which may call back into OnActivatedAsync and
        /// so into Initialize. The guard makes that callback return early instead of registering
        /// twice. The item stays non-interactable until the group activates it, and its first state
        /// goes to the animations right away.
        /// </summary>
        private void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;
            
            if (!HostMenuGroup && autoFindParentMenuGroupIfNeeded)
            {
                var parentMenuGroup = GetComponentInParent<SkeuMenuGroup>();
                if (parentMenuGroup != null)
                {
                    HostMenuGroup = parentMenuGroup;
                }
            }

            interactable = false;
            if (HostMenuGroup)
            {
                HostMenuGroup.AddMenuItem(this);
                isRegisteredToMenuGroup = true;
            }
            else
            {
                Debug.Log("Failed to add SkeuMenuItem to HostMenuGroup.");
            }

            UpdateAnimationAsync().Forget();
        }

        protected override void OnDestroy()
        {
            if (isRegisteredToMenuGroup && HostMenuGroup)
            {
                HostMenuGroup.RemoveMenuItem(this);
            }
        }

        private SkeuManager Manager => SkeuManager.Instance;

        public bool IsSelected => HostMenuGroup?.SelectedMenuItem == this;

        public bool IsFocused => Manager.FocusedMenuItem == this;

        /// <summary>
        /// show is true when the group shows items on activation; otherwise Visibility keeps its
        /// current value.
        /// </summary>
        public virtual async UniTask OnActivatedAsync(float delay, bool show)
        {
            Initialize();
            interactable = true;
            state.SetTag("Basic", "Active");
            if (show)
                state.SetTag("Visibility", "Show");
            await UpdateAnimationAsync(delay);
        }

        public virtual async UniTask OnDeactivatedAsync(float delay, bool hide)
        {
            Initialize();
            interactable = false;
            state.SetTag("Basic", "Inactive");
            if (hide)
                state.SetTag("Visibility", "Hidden");
            await UpdateAnimationAsync(delay);
        }

        public virtual async UniTask ShowAsync(float delay = 0.0f)
        {
            Initialize();
            state.SetTag("Visibility", "Show");
            await UpdateAnimationAsync(delay);
        }

        public virtual async UniTask HideAsync()
        {
            Initialize();
            state.SetTag("Visibility", "Hidden");
            await UpdateAnimationAsync();
        }

        /// <summary>
        /// Focus also selects this item within its host group, but only while that group is active;
        /// the selection and focus animations run in parallel.
        /// </summary>
        public virtual async UniTask OnFocused()
        {
            Initialize();
            onFocused.Invoke();
            using (var factory = new CompositeUniTaskFactory())
            {
                if (HostMenuGroup.IsActive)
                {
                    factory.Add(HostMenuGroup.SelectMenuItem(this));
                }

                state.SetTag("Focusing", "Focused");
                factory.Add(UpdateAnimationAsync());

                await factory.WhenAll();
            }
        }

        public virtual async UniTask OnUnfocused()
        {
            Initialize();
            state.SetTag("Focusing", "Unfocused");
            await UpdateAnimationAsync();
        }

        public virtual async UniTask OnSelected()
        {
            Initialize();
            state.SetTag("Selection", "Selected");
            await UpdateAnimationAsync();
        }

        public virtual async UniTask OnUnselected()
        {
            Initialize();
            state.SetTag("Selection", "Unselected");
            await UpdateAnimationAsync();
        }

        /// <summary>
        /// ExecuteEvents.Execute reaches handlers on this GameObject only, and it runs before the
        /// animations so both see the same state. Null entries in animations are skipped.
        /// </summary>
        public async UniTask UpdateAnimationAsync(float delay = 0.0f)
        {
            ExecuteEvents.Execute<ISkeuStateEventHandler>(gameObject, null,
                (handler, eventdata) => { handler.OnStateUpdated(state); });
            using (var factory = new CompositeUniTaskFactory())
            {
                foreach (var executer in animations)
                {
                    if (executer != null)
                    {
                        factory.Add(executer.Execute(state, delay));
                    }
                }
                await factory.WhenAll();
            }
        }

        /// <summary>
        /// Turns EventSystem selection into menu focus only for items of the active group;
        /// selecting an item of an inactive group changes nothing here.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (HostMenuGroup && HostMenuGroup.IsActive)
            {
                Manager.SetFocusedMenuItem(this);
            }
        }

        /// <summary>
        /// Order: the inspector UnityEvent, then OnSubmitObservable subscribers, then
        /// ISkeuMenuItemEventHandler components, then the OnSubmit override.
        /// </summary>
        public void Submit()
        {
            onSubmit.Invoke();
            onSubmitSubject.OnNext(Unit.Default);
            ExecuteEvents.Execute<ISkeuMenuItemEventHandler>(gameObject, null, (handler, eventData) =>
            {
                handler.OnItemSubmit();
            });

            OnSubmit();
        }

        protected virtual void OnSubmit()
        {
        }
    }
}
