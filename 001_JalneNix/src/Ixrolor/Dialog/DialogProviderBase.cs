using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// Shows messages (and maybe menus) in one style. While enabled it can be found by
    /// ProviderName, which is how DialogModule routes to it.
    /// </summary>
    public abstract class DialogProviderBase : MonoBehaviour
    {
        private static readonly List<DialogProviderBase> Enabled = new List<DialogProviderBase>();

        public abstract string ProviderName { get; }

        public abstract void Open(Action onOpened);

        /// <summary>
        /// onClosed must not be null (providers call it unchecked).
        /// </summary>
        public abstract void Close(Action onClosed);

        public abstract void ShowMessage(DialogShowMessageSettings settings, Action onNext);

        public virtual void ShowMenu(DialogShowMenuSettings settings, Action<int> onSelected)
        {
            throw new NotSupportedException($"The dialog provider \"{ProviderName}\" shows no menus.");
        }

        /// <summary>
        /// The most recently enabled provider with this name, or null. A null or empty name
        /// matches any provider.
        /// </summary>
        public static DialogProviderBase Find(string providerName)
        {
            for (var i = Enabled.Count - 1; i >= 0; i--)
            {
                var provider = Enabled[i];
                if (provider != null && (string.IsNullOrEmpty(providerName) || provider.ProviderName == providerName))
                {
                    return provider;
                }
            }

            return null;
        }

        protected virtual void OnEnable()
        {
            Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            Enabled.Remove(this);
        }
    }
}
