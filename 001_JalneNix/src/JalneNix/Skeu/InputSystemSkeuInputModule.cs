/*
 * Feeds Skeu submit and cancel presses from Input System actions. Performed callbacks raise flags,
 * and the Get...ButtonDown polls consume them. The actions are enabled and disabled along with the
 * component and disposed on destroy.
 */
using Skeu;
using UnityEngine;
using UnityEngine.InputSystem;


namespace JalneNix.Skeu
{
    public class InputSystemSkeuInputModule : SkeuInputModuleBase
    {
        [SerializeField]
        private InputActionAsset actionsAsset; 
        [SerializeField]
        private InputActionReference submitAction;
        [SerializeField]
        private InputActionReference cancelAction;

        private bool submitPerformed;
        private bool cancelPerformed;

        public InputActionAsset ActionsAsset => actionsAsset;
        
        /// <summary>
        /// Each access resolves the reference again through ToInputAction.
        /// </summary>
        public InputAction SubmitAction => submitAction.ToInputAction();
        public InputAction CancelAction => cancelAction.ToInputAction();

        private void OnEnable()
        {
            SubmitAction.Enable();
            CancelAction.Enable();
        }

        private void Start()
        {
            // These handlers are subscribed once in Start, so enabling the component again does
            // not add duplicates.
            SubmitAction.performed += _ => { submitPerformed = true; };
            CancelAction.performed += _ => { cancelPerformed = true; };
        }

        private void OnDisable()
        {
            SubmitAction?.Disable();
            CancelAction?.Disable();
        }

        private void OnDestroy()
        {
            SubmitAction?.Dispose();
            CancelAction?.Dispose();
        }

        public override bool GetSubmitButtonDown()
        {
            // Reading clears the flag, so each press is reported to one poll only, however late
            // that poll comes.
            if (!submitPerformed) return false;
            submitPerformed = false;
            return true;
        }

        public override bool GetCancelButtonDown()
        {
            if (!cancelPerformed) return false;
            cancelPerformed = false;
            return true;
        }
    }
}
