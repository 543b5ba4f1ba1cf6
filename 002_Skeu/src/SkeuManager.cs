/*
 * Singleton that tracks a stack of active menu groups, the focused menu item and an input lock,
 * and each frame turns submit and cancel presses into item submission or group cancellation.
 * Entering a group deactivates the current top and pushes the new group onto ActivationTree;
 * returning pops the top and reactivates the group beneath it. Entries are serialised through
 * currentActivationTask. Focus changes go through SetFocusedMenuItem, which unfocuses the old item
 * before focusing the new one and informs listeners.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Skeu.Utilities;
using UnityEngine;

namespace Skeu
{
    public class SkeuManager : MonoBehaviour
    {
        public delegate void FocusedItemChangedEvent(SkeuMenuItem item);

        [SerializeField] SkeuMenuGroup defaultMenuGroup;
        UniTask currentActivationTask;

        public static SkeuManager Instance { get; private set; }

        /// <summary>
        ///     Register this component as singleton if there is no registered instance.
        /// </summary>
        /// <returns>Whether this component is successfully registered.</returns>
        bool InitializeSingleton()
        {
            if (!Instance)
            {
                RegisterAsSingleton();
                return true;
            }

            // A second manager destroys its own GameObject, so any other components on that object
            // go with it.
            Destroy(gameObject);
            return false;
        }

        void RegisterAsSingleton()
        {
            if (!Instance)
                Instance = this;
        }

        bool IsRegisteredAsSingleton => this == Instance;

        public SkeuInputModuleBase InputModule { get; private set; }

        void Awake()
        {
            if (!InitializeSingleton())
                return;

            // When no input module is on the object, the standalone module is added so that Update
            // has an input source to poll.
            InputModule = GetComponent<SkeuInputModuleBase>();
            if (!InputModule)
                InputModule = gameObject.AddComponent<SkeuStandaloneInputModule>();
        }

        void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a duplicate does not
            // unregister the real one.
            if (IsRegisteredAsSingleton)
                Instance = null;
        }

        protected void OnEnable()
        {
        }

        protected virtual void Start()
        {
            if (defaultMenuGroup != null)
                EnterMenuGroup(defaultMenuGroup);
        }

        List<SkeuMenuGroup> ActivationTree { get; set; } = new List<SkeuMenuGroup>();
        /// <summary>
        /// The last entry is the top of the stack; this is null when no group is active.
        /// </summary>
        public SkeuMenuGroup ActiveMenuGroup => ActivationTree.LastOrDefault();
        public SkeuMenuItem FocusedMenuItem { get; private set; }
        public bool IsLocked { get; private set; }

        public void EnterMenuGroup(SkeuMenuGroup menuGroup)
        {
            EnterMenuGroupAsync(menuGroup).Forget();
        }

        public void ReturnToParentMenuGroup(bool waitForDeactivated)
        {
            ReturnToParentMenuGroupAsync(waitForDeactivated).Forget();
        }

        public async UniTask EnterMenuGroupAsync(SkeuMenuGroup menuGroup, bool waitForDeactivated = false)
        {
            // This is a loop because another waiting caller may have started a new activation by
            // the time this one resumes.
            while (currentActivationTask.Status == UniTaskStatus.Pending)
                await currentActivationTask;

            // The check runs after waiting, so the group's state at the moment of entry is what
            // counts. A failure throws and leaves the stack unchanged.
            if (!menuGroup.CanBeActivated)
                throw new System.InvalidOperationException("MenuGroup can't be activated now.");

            currentActivationTask = InternalEnterMenuGroupAsync(menuGroup, waitForDeactivated).Preserve();
            await currentActivationTask;
        }

        public async UniTask ReturnToParentMenuGroupAsync(bool waitForDeactivated = false)
        {
            // Waiting for a pending entry ensures the group being popped is the one that entry
            // pushed.
            await currentActivationTask;

            if (ActiveMenuGroup == null)
                return;

            SetFocusedMenuItem(null);
            // Deactivation starts before removal. Without waitForDeactivated, the parent
            // reactivates while the child is still animating out.
            var deactivateTask = ActiveMenuGroup.OnDeactivatedAsync(true);

            if (waitForDeactivated)
                await deactivateTask;

            ActivationTree.Remove(ActiveMenuGroup);

            if (ActiveMenuGroup != null)
                await ActiveMenuGroup.OnActivatedAsync(false);
            else
                SetFocusedMenuItem(null);
        }

        async UniTask InternalEnterMenuGroupAsync(SkeuMenuGroup menuGroup, bool waitForDeactivated = false)
        {
            // Deactivate
            var activeMenuGroup = ActiveMenuGroup;
            UniTask deactivateTask;
            if (activeMenuGroup != null)
            {
                SetFocusedMenuItem(null);
                deactivateTask = ActiveMenuGroup.OnDeactivatedAsync(false);

                if (waitForDeactivated)
                    await deactivateTask;
            }

            // The previous group stays in the tree beneath the new one, so returning can
            // reactivate it.
            ActivationTree.Add(menuGroup);
            await menuGroup.OnActivatedAsync(true);
        }

        /// <summary>
        ///     Close all activated menu group.
        /// </summary>
        /// <param name="sequential">Whether to close them sequentially (true) or at the same time (false).</param>
        public async UniTask DeactivateAllMenuGroups(bool sequential = false)
        {
            if (sequential)
            {
                while (ActiveMenuGroup != null)
                    await ReturnToParentMenuGroupAsync();
            }
            else
            {
                SetFocusedMenuItem(null);
                using (var factory = new CompositeUniTaskFactory())
                {
                    // Each pass removes the current top, so the loop walks the stack down until it
                    // is empty and collects every deactivation to await together.
                    while (ActiveMenuGroup)
                    {
                        factory.Add(ActiveMenuGroup.OnDeactivatedAsync(true));
                        ActivationTree.Remove(ActiveMenuGroup);
                    }

                    await factory.WhenAll();
                }
            }
        }

        public void LockOperation()
        {
            IsLocked = true;
        }

        public void UnlockOperation()
        {
            IsLocked = false;
        }

        public void SetFocusedMenuItem(SkeuMenuItem menuItem)
        {
            // Setting the same item again does nothing and raises no event.
            if (FocusedMenuItem == menuItem)
                return;

            if (FocusedMenuItem != null)
                FocusedMenuItem.OnUnfocused().Forget();

            FocusedMenuItem = menuItem;

            if (FocusedMenuItem != null)
                FocusedMenuItem.OnFocused().Forget();

            OnFocusedItemChanged?.Invoke(menuItem);
        }

        public event FocusedItemChangedEvent OnFocusedItemChanged;

        void Update()
        {
            if (IsLocked)
                return;

            var submit = InputModule.GetSubmitButtonDown();
            var cancel = InputModule.GetCancelButtonDown();

            // Submit wins over cancel in the same frame and only reaches an interactable focused
            // item. Otherwise, a cancel goes to the top group.
            if (submit && FocusedMenuItem != null && FocusedMenuItem.interactable)
            {
                FocusedMenuItem?.Submit();
                return;
            }

            if (cancel)
                ActiveMenuGroup?.CancelAsync().Forget();
        }
    }
}
