/*
 * Drives one menu level: it keeps its child menu items in sibling order, sends activation,
 * deactivation, show and hide to them as parallel UniTasks, and tracks which item is selected.
 * SkeuManager decides which group is active, and IsActive, CancelAsync and ReturnToParentAsync
 * defer to it. Activation sets state tags, may stagger item show animations, and then restores the
 * saved or default selection. Items join through AddMenuItem and leave through RemoveMenuItem,
 * which moves the selection to a neighbour. ShowAsync and HideAsync open and close CanBeActivated
 * around the animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Skeu.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Cysharp.Threading.Tasks;
using UnityEngine.Serialization;


namespace Skeu
{
    public class SkeuMenuGroup : SkeuAnimatableElement
    {
        public delegate void SelectedMenuItemChangedEvent(SkeuMenuItem newValue);

        public delegate void DeactivatedEvent();

        [SerializeField]
        private float animationsShowDelay = 0.0f;

        [SerializeField]
        private bool allowActivationDuringShow = false;

        [SerializeField]
        private bool showOnActivate = false;

        [SerializeField]
        private bool hideOnReturn = true;

        /// <summary>
        /// Extra delay per list position when items show in turn. Item n starts at
        /// itemShowDelayStart + n * itemShowDelay, so with the defaults the third item (n = 2)
        /// starts at 0.2 + 0.0667 ≈ 0.267.
        /// </summary>
        [SerializeField]
        private float itemShowDelay = 0.0333333333f;

        [SerializeField]
        private float itemShowDelayStart = 0.2f;

        /// <summary>
        /// Index of the item selected when no saved selection applies; an out-of-range value falls
        /// back to the first item.
        /// </summary>
        [SerializeField]
        private int defaultSelection = 0;

        [SerializeField]
        private bool returnByCancel = true;

        /// <summary>
        /// When true, reactivation reselects LastSelectedMenuItem instead of the item at
        /// defaultSelection.
        /// </summary>
        [SerializeField]
        private bool saveSelection = true;

        [SerializeField]
        private UnityEvent onCancel;

        [SerializeField]
        private UnityEvent onReturn;

        /// <summary>
        /// Kept sorted by transform sibling index, so list positions match hierarchy order; they
        /// set the show stagger and the backward search for an active item.
        /// </summary>
        protected List<SkeuMenuItem> menuItems = new List<SkeuMenuItem>();

        private SkeuMenuItem selectedMenuItem;
        /// <summary>
        /// Cleared during hide and, unless allowActivationDuringShow is set, while show animations
        /// run; set once ShowAsync finishes.
        /// </summary>
        private bool canBeActivated;

        private SkeuManager Manager => SkeuManager.Instance;

        public bool IsActive => Manager.ActiveMenuGroup == this;

        public IReadOnlyCollection<SkeuMenuItem> MenuItem => menuItems;

        public event SelectedMenuItemChangedEvent OnSelectedMenuItemChanged;

        public event DeactivatedEvent OnDeactivatedEvent;

        public UnityEvent OnCancel => onCancel;

        public UnityEvent OnReturn => onReturn;

        public SkeuMenuItem SelectedMenuItem
        {
            get { return selectedMenuItem; }
            // Stores every non-null selection in LastSelectedMenuItem, so clearing the selection
            // on deactivation keeps the item to restore later.
            private set
            {
                this.selectedMenuItem = value;
                if (value != null)
                    LastSelectedMenuItem = value;
            }
        }

        private SkeuMenuItem LastSelectedMenuItem { get; set; }

        /// <summary>
        /// showOnActivate makes the group activatable even while hidden, because activation itself
        /// will show it.
        /// </summary>
        public bool CanBeActivated => canBeActivated || showOnActivate;

        /// <summary>
        /// forward true means the group is being entered, and OnGroupEnter goes first to handlers
        /// on this GameObject.
        /// </summary>
        public virtual async UniTask OnActivatedAsync(bool forward)
        {
            if (forward)
                ExecuteEvents.Execute<ISkeuMenuGroupEventHandler>(gameObject, null,
                    (handler, eventData) => { handler.OnGroupEnter(); });
            try
            {
                using var factory = new CompositeUniTaskFactory();

                state.SetTag("Basic", "Active");
                // Only activating a group that is not already shown staggers the item show
                // animations; otherwise items just switch to active with no delay.
                if (showOnActivate && state.GetTag("Visibility") != "Show")
                {
                    state.SetTag("Visibility", "Show");
                    factory.Add(UpdateAnimationAsync(animationsShowDelay));
                    var showItemIndex = 0;
                    foreach (var item in menuItems)
                    {
                        factory.Add(item.OnActivatedAsync(itemShowDelayStart + itemShowDelay * showItemIndex, true));
                        showItemIndex++;
                    }
                }
                else
                {
                    factory.Add(UpdateAnimationAsync());
                    foreach (var item in menuItems)
                    {
                        factory.Add(item.OnActivatedAsync(0f, false));
                    }
                }

                await factory.WhenAll();
                return;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unchanged, and the finally block below still sets a
                // selection.
                throw;
            }
            finally
            {
                // Runs on success and on cancellation alike, so a selection is set even if the
                // animations are cut short.
                if (saveSelection == false || LastSelectedMenuItem == null || !menuItems.Contains(LastSelectedMenuItem))
                {
                    // ElementAtOrDefault yields null for a negative or too-large defaultSelection,
                    // so the first item is used instead; with no items nothing is selected.
                    var item = menuItems.ElementAtOrDefault(defaultSelection) ?? menuItems.FirstOrDefault();
                    if (item != null)
                        item.Select();
                }
                else
                {
                    var index = menuItems.IndexOf(LastSelectedMenuItem);
                    // Walks backward past items whose GameObject is inactive. For example, if
                    // saved index 3 is inactive and index 2 is active, item 2 is selected; if no
                    // earlier item is active, nothing is selected.
                    while (index >= 0 && !menuItems[index].gameObject.activeInHierarchy)
                    {
                        index--;
                    }

                    if (index >= 0)
                        menuItems[index].Select();
                }
            }
        }

        /// <summary>
        /// removedFromTree marks leaving this group entirely. Only then does onReturn fire, the
        /// group may hide, and the selection is cleared.
        /// </summary>
        public virtual async UniTask OnDeactivatedAsync(bool removedFromTree)
        {
            if (removedFromTree)
            {
                onReturn?.Invoke();
                if (hideOnReturn)
                    state.SetTag("Visibility", "Hidden");
            }

            ExecuteEvents.EventFunction<ISkeuMenuGroupEventHandler> eventFunction = null;
            if (removedFromTree)
                eventFunction = (handler, eventData) => { handler.OnGroupLeave(true); };
            else
                eventFunction = (handler, eventData) => { handler.OnGroupLeave(false); };
            // Leave handlers are notified before the deactivation animations start, while
            // OnDeactivatedEvent fires only after all of them finish.
            ExecuteEvents.Execute<ISkeuMenuGroupEventHandler>(gameObject, null, eventFunction);

            using (var factory = new CompositeUniTaskFactory())
            {
                state.SetTag("Basic", "Inactive");
                factory.Add(UpdateAnimationAsync());

                foreach (var item in menuItems)
                {
                    // Items hide along with the group only when it is leaving and hideOnReturn is
                    // set.
                    if (removedFromTree && hideOnReturn)
                        factory.Add(item.OnDeactivatedAsync(0f, true));
                    else
                        factory.Add(item.OnDeactivatedAsync(0f, false));
                }
                if (removedFromTree)
                    factory.Add(SelectMenuItem(null));

                await factory.WhenAll();
            }

            OnDeactivatedEvent?.Invoke();
        }

        public override async UniTask ShowAsync()
        {
            // Activation is blocked during the show unless allowActivationDuringShow is set, and
            // allowed once every item animation has finished.
            canBeActivated = allowActivationDuringShow;
            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(base.ShowAsync());

                var index = 0;
                foreach (var item in menuItems)
                {
                    // Items start one after another by list position, using the same stagger as
                    // activation with showOnActivate.
                    factory.Add(item.ShowAsync(itemShowDelayStart + itemShowDelay * index));
                    index++;
                }

                await factory.WhenAll();
            }

            canBeActivated = true;
        }

        public override async UniTask HideAsync()
        {
            canBeActivated = false;
            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(base.HideAsync());

                foreach (var item in menuItems)
                {
                    factory.Add(item.HideAsync());
                }

                await factory.WhenAll();
            }
        }

        /// <summary>
        /// onCancel fires on every cancel; returning to the parent also needs returnByCancel and
        /// this group being the active one.
        /// </summary>
        public async UniTask CancelAsync()
        {
            onCancel?.Invoke();
            if (returnByCancel && IsActive)
            {
                await Manager.ReturnToParentMenuGroupAsync(false);
            }
        }

        /// <summary>
        /// Does nothing when menuItem is already selected. Otherwise the old item animates out and
        /// the new one animates in, in parallel, and listeners hear of the change before those
        /// animations end.
        /// </summary>
        public virtual async UniTask SelectMenuItem(SkeuMenuItem menuItem)
        {
            if (SelectedMenuItem == menuItem)
                return;
            var value = menuItem;
            using (var factory = new CompositeUniTaskFactory())
            {
                // The Contains check skips an item already taken out of the list, since
                // RemoveMenuItem leaves the removed item as SelectedMenuItem until another is
                // chosen.
                if (SelectedMenuItem && menuItems.Contains(SelectedMenuItem))
                {
                    factory.Add(SelectedMenuItem.OnUnselected());
                }

                SelectedMenuItem = menuItem;
                if (SelectedMenuItem)
                {
                    factory.Add(SelectedMenuItem.OnSelected());
                }

                OnSelectedMenuItemChanged?.Invoke(value);

                await factory.WhenAll();
            }
        }

        public int IndexOfMenuItem(SkeuMenuItem menuItem)
        {
            return menuItems.IndexOf(menuItem);
        }

        /// <summary>
        /// Brings the new item into the group's current state at once. In an active group it is
        /// activated without delay and takes the selection if there is none; otherwise it is marked
        /// inactive. These tasks are not awaited.
        /// </summary>
        public void AddMenuItem(SkeuMenuItem menuItem)
        {
            menuItems.Add(menuItem);
            if (IsActive)
            {
                menuItem.OnActivatedAsync(0f, showOnActivate).Forget();
                if (SelectedMenuItem == null)
                    menuItem.Select();
            }
            else
            {
                menuItem.OnDeactivatedAsync(0f, false).Forget();
            }

            // Re-sorts after each add, so items that register in any Start order still end up in
            // hierarchy order.
            menuItems.Sort((a, b) => a.transform.GetSiblingIndex() - b.transform.GetSiblingIndex());
        }

        /// <summary>
        /// When the selected item is removed, the item that moves into its index is chosen, or the
        /// last item if it was at the end, stepping back past inactive ones. For example, with A,
        /// B, C and B selected, removing B selects C, or A if C is inactive.
        /// </summary>
        public void RemoveMenuItem(SkeuMenuItem menuItem)
        {
            var index = menuItems.IndexOf(SelectedMenuItem);
            var willRemoveSelectedMenuItem = menuItem == SelectedMenuItem;
            menuItems.Remove(menuItem);
            if (willRemoveSelectedMenuItem && index != -1)
            {
                if (index >= menuItems.Count)
                    index = menuItems.Count - 1;
                while (index >= 0 && !menuItems[index].gameObject.activeInHierarchy)
                {
                    index--;
                }

                if (index >= 0)
                {
                    SelectMenuItem(menuItems[index]).Forget();
                }
            }
        }

        public void EnterMenuGroup()
        {
            SkeuManager.Instance.EnterMenuGroup(this);
        }

        public void ReturnToParent()
        {
            ReturnToParentAsync().Forget();
        }

        /// <summary>
        /// Throws InvalidOperationException synchronously when the group is not active, since this
        /// method is not async; ReturnToParent therefore passes the exception to its own caller.
        /// </summary>
        public UniTask ReturnToParentAsync()
        {
            if (!IsActive)
                throw new InvalidOperationException();
            return SkeuManager.Instance.ReturnToParentMenuGroupAsync(false);
        }
    }
}
