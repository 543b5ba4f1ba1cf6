/*
 * Dialog provider that hands all of its work to two serialized windows: open, close and messages
 * go to a MessageWindowBase, and menus go to a MenuWindowBase. Its settings type adds a text
 * effect mask and a localized string. Message prefers the localized text and falls back to the
 * base Message. MessageWindowBase is the abstract contract that concrete message windows implement
 * so this provider can drive them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JalneNix.UI;
using Ixrolor.Dialog;

namespace JalneNix.Ixrolor
{
    public class JalneNixRegularDialogProvider : DialogProvider<JalneNixRegularDialogShowMessageSettings>
    {
        [SerializeField]
        private MessageWindowBase messageWindow;

        [SerializeField]
        private MenuWindowBase menuWindow;

        public override string ProviderName => "JalneNixRegular";
        
        public override void Open(Action onOpened)
        {
            messageWindow.Open(onOpened);
        }

        public override void Close(Action onClosed)
        {
            messageWindow.Close(onClosed);
        }

        /// <summary>
        /// Receives the provider's own settings type, so the window gets the text effect and
        /// localized message along with the base fields.
        /// </summary>
        protected override void ShowMessage(JalneNixRegularDialogShowMessageSettings settings, Action onNext)
        {
            messageWindow.Show(settings, onNext);
        }

        public override void ShowMenu(DialogShowMenuSettings settings, Action<int> onSelected)
        {
            menuWindow.Open(settings, onSelected);
        }
    }

    public class JalneNixRegularDialogShowMessageSettings : DialogShowMessageSettings
    {
        [SerializeField]
        private TextEffectMask textEffect;
        
        [SerializeField]
        private ORLL.Unity.LocalizedString localizedMessage;

        public TextEffectMask TextEffect => textEffect;

        public ORLL.Unity.LocalizedString LocalizedMessage => localizedMessage;

        public override string Message
        {
            get
            {
                // Any exception thrown by the localized lookup is swallowed, and the plain base
                // Message is returned instead.
                try
                {
                    return localizedMessage.GetTextOneTime();
                }
                catch
                {
                    return base.Message;
                }
            }
        }
    }
    
    public abstract class MessageWindowBase : MonoBehaviour
    {
        public abstract void Open(Action onOpened);
        public abstract void Close(Action onClosed);

        public abstract void Show(JalneNixRegularDialogShowMessageSettings settings, Action onNext);
    }
}
