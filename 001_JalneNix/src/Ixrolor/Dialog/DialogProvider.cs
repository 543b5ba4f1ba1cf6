using System;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// A provider with its own settings type. Settings of another type are copied into a new
    /// TSettings (base members only); null settings give an empty TSettings.
    /// </summary>
    public abstract class DialogProvider<TSettings> : DialogProviderBase
        where TSettings : DialogShowMessageSettings, new()
    {
        public sealed override void ShowMessage(DialogShowMessageSettings settings, Action onNext)
        {
            if (!(settings is TSettings typed))
            {
                typed = new TSettings();
                settings?.CopyTo(typed);
            }

            ShowMessage(typed, onNext);
        }

        protected abstract void ShowMessage(TSettings settings, Action onNext);
    }
}
