using System;
using UniRx;
using UnityEngine;

namespace ORLL.Unity
{
    /// <summary>
    /// A localized text as a read-only reactive property: its value follows the current pack.
    /// It binds to the Localizer on first read or subscription; before one exists the value is
    /// the default text (or the path).
    /// </summary>
    [Serializable]
    public class ReactiveLocalizedString : IReadOnlyReactiveProperty<string>
    {
        [SerializeField] private string path;
        [SerializeField] private string defaultText;

        private ReactiveProperty<string> text;
        private Localizer boundLocalizer;

        public ReactiveLocalizedString()
        {
        }

        public ReactiveLocalizedString(string path, string defaultText = null)
        {
            this.path = path;
            this.defaultText = defaultText;
        }

        public string Value => Bind().Value;

        public bool HasValue => true;

        public IDisposable Subscribe(IObserver<string> observer)
        {
            return Bind().Subscribe(observer);
        }

        private ReactiveProperty<string> Bind()
        {
            if (text == null)
            {
                text = new ReactiveProperty<string>(defaultText ?? path);
            }

            var localizer = Localizer.Instance;
            if (localizer != null && localizer != boundLocalizer)
            {
                boundLocalizer = localizer;
                localizer.OnCurrentLocalizationPackChanged
                    .Subscribe(_ => text.Value = localizer.GetTextByPath(path, defaultText ?? path));
                text.Value = localizer.GetTextByPath(path, defaultText ?? path);
            }

            return text;
        }
    }
}
