using System;
using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// The dialog service of a script player: routes messages and menus to providers by name,
    /// keeps track of the open provider, and owns the screen fade.
    /// </summary>
    public class DialogModule : EventScriptPlayerModule
    {
        /// <summary>
        /// Used when a message names no provider, and for menus while none is open.
        /// </summary>
        [SerializeField] private string defaultProviderName;

        [SerializeField] private DialogFade fade = new DialogFade();

        public DialogFade Fade => fade;

        /// <summary>
        /// The provider opened by the last message, until Close.
        /// </summary>
        public DialogProviderBase CurrentProvider { get; private set; }

        /// <summary>
        /// Shows the message in the named provider. When another provider (or none) is open, the
        /// open one is closed and the named one opened first. Throws ScriptExecutionException when
        /// no enabled provider has the name.
        /// </summary>
        public void ShowMessage(string providerName, DialogShowMessageSettings settings, Action onNext)
        {
            var provider = GetProvider(providerName);
            if (provider == CurrentProvider)
            {
                provider.ShowMessage(settings, onNext);
                return;
            }

            Close(() =>
            {
                CurrentProvider = provider;
                provider.Open(() => provider.ShowMessage(settings, onNext));
            });
        }

        /// <summary>
        /// Closes the open provider; with none open, onClosed runs at once.
        /// </summary>
        public void Close(Action onClosed)
        {
            onClosed ??= () => { };
            var provider = CurrentProvider;
            CurrentProvider = null;
            if (provider)
            {
                provider.Close(onClosed);
            }
            else
            {
                onClosed();
            }
        }

        /// <summary>
        /// Shows the menu in the open provider, or in the default provider when none is open.
        /// </summary>
        public void ShowMenu(DialogShowMenuSettings settings, Action<int> onSelected)
        {
            var provider = CurrentProvider ? CurrentProvider : GetProvider(null);
            provider.ShowMenu(settings, onSelected);
        }

        private DialogProviderBase GetProvider(string providerName)
        {
            if (string.IsNullOrEmpty(providerName)) providerName = defaultProviderName;

            var provider = DialogProviderBase.Find(providerName);
            if (!provider)
            {
                throw new ScriptExecutionException($"Dialog provider \"{providerName}\" is not found.");
            }

            return provider;
        }

        private void Update()
        {
            fade.Tick(Time.unscaledDeltaTime);
        }
    }
}
