/*
 * Holds the UI palette and a stack of MenuGroups in which only the top group is active. Entering
 * pushes a group, returning pops it, and every push, pop or clear reapplies the top. The
 * ActiveMenuGroup setter turns the old group off and the new one on. A static Instance prefers the
 * MainSystem's manager and otherwise falls back to a manager registered in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using Skeu;
using UniRx;
using UnityEngine.EventSystems;

namespace JalneNix.UI.UIOperation {
    public class UIOperationManager : MonoBehaviour {
        [SerializeField]
        private bool RegisterAsStandalone;

        /// <summary>
        /// MainSystem's manager wins whenever MainSystem exists, even if a standalone one was
        /// registered.
        /// </summary>
        public static UIOperationManager Instance {
            get {
                if (MainSystem.Instance) {
                    return MainSystem.Instance.UIOperationManagerInstance;
                }
                else {
                    return StandaloneInstance;
                }
            }
        }

        private static UIOperationManager StandaloneInstance;


        private void Awake() {
            // Only the first flagged manager to run Awake registers. Later ones are ignored while
            // it is alive.
            if (RegisterAsStandalone && !StandaloneInstance) {
                StandaloneInstance = this;
            }
        }

        [SerializeField]
        MenuGroup DefaultMenuGroup;

        [SerializeField]
        public Color[] MonoColors;

        [SerializeField]
        public Color[] TintColors;

        /// <summary>
        /// The last entry is the active group. Earlier entries are parents that become active again
        /// as entries are popped.
        /// </summary>
        private List<MenuGroup> ActiveMenuTree = new List<MenuGroup>();

        private MenuGroup _ActiveMenuGroup = null;
        public MenuGroup ActiveMenuGroup {
            get => _ActiveMenuGroup;
            private set {
                // The old group is switched off before the new one is switched on. Assigning the
                // same group again deactivates and reactivates it, firing both hooks.
                if (_ActiveMenuGroup && _ActiveMenuGroup.IsActive) {
                    _ActiveMenuGroup.IsActive = false;
                }
                _ActiveMenuGroup = value;
                if (_ActiveMenuGroup) {
                    _ActiveMenuGroup.IsActive = true;
                }
            }
        }

        public void SetActiveMenuGroup(MenuGroup menuGroup) {
            // Clearing first deactivates the current group, so even an already active group is
            // re-entered with fresh hooks.
            ActiveMenuTreeClear();
            ActiveMenuTreeEnterMenuGroup(menuGroup);
            
        }

        public void ActiveMenuTreeEnterMenuGroup(MenuGroup mg) {
            ActiveMenuTree.Add(mg);
            ApplyMenuTree();
        }
        public void ActiveMenuTreeReturnToParentMenu() {
            // Popping an empty stack removes nothing, and reapplying then sets no active group.
            if (ActiveMenuTree.Count >= 1) {
                ActiveMenuTree.RemoveAt(ActiveMenuTree.Count - 1);
            }
            ApplyMenuTree();
        }

        public void ActiveMenuTreeClear() {
            ActiveMenuTree.Clear();
            ApplyMenuTree();
        }

        void ApplyMenuTree() {
            if (ActiveMenuTree.Count >= 1) {
                ActiveMenuGroup = ActiveMenuTree[ActiveMenuTree.Count - 1];
            }
            else {
                ActiveMenuGroup = null;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            
            // The default group is made active without being pushed on the stack, so a later
            // return to the parent leaves no active group.
            if(DefaultMenuGroup) {
                ActiveMenuGroup = DefaultMenuGroup;
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void OnDebugMenuPage() {
            if (GUILayout.Button("Print Active MenuGroup")) {
                Debug.Log($"[UIOperationManager] Active MenuGroup is: {ActiveMenuGroup.gameObject.name}", ActiveMenuGroup);
            }
            if (GUILayout.Button("Print Active MenuItem")) {
                Debug.Log($"[UIOperationManager] Active MenuItem is: {UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name}", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            }
        }
    }
}
