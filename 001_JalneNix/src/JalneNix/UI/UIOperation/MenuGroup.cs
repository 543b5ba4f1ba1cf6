/*
 * Groups DynamicMenuItems into one menu page that is turned on and off as a unit. The IsActive
 * setter switches every child's selectability and can pick a default node. It fires the activation
 * or deactivation hooks only when the value actually changes. Children come from a serialized
 * array copied into ChildMenuNodes on first use, and each child learns its parent so it can call
 * SelectItem. UIOperationManager usually drives IsActive through its active menu stack, and Cancel
 * pops that stack.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;

namespace JalneNix.UI.UIOperation {
    public class MenuGroup : MonoBehaviour {
        public List<DynamicMenuItem> ChildMenuNodes { get; } = new List<DynamicMenuItem>();
        private bool IsInitialized = false;

        [SerializeField]
        private DynamicMenuItem[] _ChildMenuNodes;

        [SerializeField]
        private bool AutoSelectDefaultNode = false;

        [SerializeField]
        private DynamicMenuItem DefaultNode;

        [SerializeField]
        private bool KeepSelectedOnDeactivate = false;

        [Serializable]
        public class MenuGroupOnSelectedItemChangedEvent : UnityEvent<DynamicMenuItem> { }

        [SerializeField]
        private MenuGroupOnSelectedItemChangedEvent OnSelectedItemChanged;


        /// <summary>
        /// Only button items are recorded here, because SelectItem takes a button.
        /// </summary>
        private DynamicMenuItemButton LastSelectedItem = null;

        [SerializeField]
        private bool CanGoBackByCancelButton = false;

        [SerializeField]
        private UnityEvent OnDeactivatedEvent;

        [SerializeField]
        private UnityEvent OnCanceledEvent;

        public bool IsActive { 
            get => _IsActive;
            set {
                var s = _IsActive;
                _IsActive = value;

                // Deactivation makes all children unselectable, so their style switches to the
                // inactive palette.
                if (!_IsActive) {
                    SetUnselectableAllNode();
                }
                else {
                    // Initialization runs first so a group activated before its own Start already
                    // has its children. Clearing the selection lets SelectDefaultNode, which
                    // returns early while anything is selected, choose a node.
                    EnsureInitialized();
                    // アクティブにするときは一度選択しているコントロールを外す
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                    SetSelectableAllNode();

                    if (AutoSelectDefaultNode) {
                        SelectDefaultNode();
                    }
                }

                // Hooks fire only on a real transition. Setting true twice reruns the
                // selectability work but calls OnActivated once.
                if (!s && value) {
                    OnActivated();
                }
                else if (s && !value) {
                    OnDeactivated();
                    OnDeactivatedEvent.Invoke();
                }
            }
        }

        protected virtual void OnActivated() {

        }

        protected virtual void OnDeactivated() {

        }

        /// <summary>
        /// The node is chosen in this order: the last selected button, when
        /// KeepSelectedOnDeactivate is set, then DefaultNode, then the first child.
        /// </summary>
        private void SelectDefaultNode() {
            //If item is already selected
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null) return;

            if (KeepSelectedOnDeactivate && LastSelectedItem) {
                LastSelectedItem.Select();
                InvokeOnSelectedItemChanged(LastSelectedItem);
                return;
            } else {
                // The fallback needs at least one entry in ChildMenuNodes when no DefaultNode is
                // set.
                if (DefaultNode) {
                    DefaultNode.Select();
                    InvokeOnSelectedItemChanged(DefaultNode);
                } else {
                    // デフォルトノードが指定されていないときは最初の項目をデフォルトノードにする
                    ChildMenuNodes[0].Select();
                    InvokeOnSelectedItemChanged(ChildMenuNodes[0]);
                }
            }

            // If the EventSystem still has no selection, for example because the node is not yet
            // selectable, the choice is retried on the next frame. The last-item branch returned
            // above and is not retried.
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
                Observable.NextFrame().Subscribe(_ => {
                    SelectDefaultNode();
                });
        }

        private void SetUnselectableAllNode() {
            foreach (var child in ChildMenuNodes) {
                if (child) child.IsSelectable = false;
            }
        }

        private void SetSelectableAllNode() {
            foreach (var child in ChildMenuNodes) {
                if (child) child.IsSelectable = true;
            }
        }

        private bool _IsActive = false;

        /// <summary>
        /// Null children are skipped, and an item not found in the list still becomes
        /// LastSelectedItem and is reported.
        /// </summary>
        public void SelectItem(DynamicMenuItemButton item) {
            LastSelectedItem = item;
            foreach (var child in ChildMenuNodes) {
                if (child == item) {
                    child.IsSelected = true;
                }
                else if (child) {
                    child.IsSelected = false;
                }
            }
            InvokeOnSelectedItemChanged(item);
        }

        public void Activate(bool doUseMenuGroupTree) {
            if (doUseMenuGroupTree) {
                UIOperationManager.Instance.ActiveMenuTreeEnterMenuGroup(this);
            }
            else {
                UIOperationManager.Instance.SetActiveMenuGroup(this);
            }
        }

        private void Start() {
            EnsureInitialized();
        }

        /// <summary>
        /// The serialized array is appended only once, even though Start, the IsActive setter and
        /// ProgrammableMenuGroup.Open all call this. Items added with AddChild before that keep
        /// their place ahead of it.
        /// </summary>
        protected void EnsureInitialized() {
            if (IsInitialized) {
                return;
            }
            IsInitialized = true;

            ChildMenuNodes.AddRange(_ChildMenuNodes);
            foreach (var child in ChildMenuNodes) {
                if (child) child.NotifyParent(this);
            }
            // Inactive groups start with unselectable children, so their items cannot be picked
            // before activation.
            if (!IsActive) {
                SetUnselectableAllNode();
            }
        }

        public void AddChild(DynamicMenuItem item) {
            ChildMenuNodes.Add(item);
            item.NotifyParent(this);
            // A new child matches the group's current state and starts unselected. RemoveChild and
            // ClearChildren leave the removed items' state as it was.
            item.IsSelectable = IsActive;
            item.IsSelected = false;
        }

        public void RemoveChild(DynamicMenuItem item) {
            ChildMenuNodes.Remove(item);
        }

        public void ClearChildren() {
            ChildMenuNodes.Clear();
        }

        private void Update() {
            if (IsActive && CanGoBackByCancelButton) {
                // Cancel input is polled only while this group is active and the option is on.
                if(CrossPlatformInputManager.GetButtonDown("Act2")) {
                    Cancel();
                }
            }
        }

        public void Cancel(){
            // The stack is popped first, which deactivates this group if it was on top, and then
            // the cancel event runs.
            UIOperationManager.Instance.ActiveMenuTreeReturnToParentMenu();
            OnCanceledEvent.Invoke();
        }

        private void InvokeOnSelectedItemChanged(DynamicMenuItem item) {
            if (OnSelectedItemChanged != null) {
                OnSelectedItemChanged.Invoke(item);
            }
        }
    }
}
