/*
 * Shows an OK/Cancel dialog by entering a menu group and reports the choice through one of two
 * callbacks. Open fills in the texts and stores the callbacks. A submit on either button first
 * leaves the menu group, then runs and clears the matching callback.
 */
using System;
using JalneNix.UI.UIOperation;
using Skeu;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIConfirmDialog : MonoBehaviour
    {
        [SerializeField] private SkeuMenuGroup targetMenuGroup;

        [SerializeField] private Text titleText;
        [SerializeField] private Text messageText;

        public bool IsOpened => targetMenuGroup.IsActive;

        private Action OnOk { get; set; }
        private Action OnCancel { get; set; }

        private void Start()
        {
            okButton.OnSubmitObservable.Subscribe(_ => OnSubmitOkButton()).AddTo(this);
            cancelButton.OnSubmitObservable.Subscribe(_ => OnSubmitCancelButton()).AddTo(this);
        }

        private void OnSubmitOkButton()
        {
            ReturnToParent();

            OnOk?.Invoke();
            // The callback is cleared after it runs, so a later submit without a new Open does not
            // repeat it; the other callback stays stored until the next Open replaces it.
            OnOk = null;
        }

        private void OnSubmitCancelButton()
        {
            ReturnToParent();

            OnCancel?.Invoke();
            OnCancel = null;
        }

        private void ReturnToParent()
        {
            if (targetMenuGroup.IsActive)
            {
                targetMenuGroup.ReturnToParent();
            }
        }

        [SerializeField] private Text okText;
        [SerializeField] private Text cancelText;

        [SerializeField] private SkeuMenuItem okButton;
        [SerializeField] private SkeuMenuItem cancelButton;

        public void Open(string title, string message, string okLabel, string cancelLabel, Action onOk, Action onCancel)
        {
            // Opening while the menu group is active throws, so callers must wait for the current
            // dialog to close.
            if (IsOpened) throw new InvalidOperationException();
            
            titleText.text = title;
            messageText.text = message;
            okText.text = okLabel;
            cancelText.text = cancelLabel;
            
            OnOk = onOk;
            OnCancel = onCancel;
            
            targetMenuGroup.EnterMenuGroup();
        }
    }
}
