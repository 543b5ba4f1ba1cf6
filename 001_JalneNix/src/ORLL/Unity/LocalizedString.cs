using System;
using MessagePack;
using UniRx;
using UnityEngine;

namespace ORLL.Unity
{
    /// <summary>
    /// A text addressed by path (unit path, '/', key: "UI/System/Progress_SavingMessage").
    /// Missing texts give the fallback pack's text, then the default text, then the path.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class LocalizedString : IDisposable
    {
        [SerializeField] private string path;
        [SerializeField] private string defaultText;

        private Localizer localizer;
        private IDisposable subscription;
        private Action<string> onTextChanged;

        public LocalizedString()
        {
        }

        public LocalizedString(string path) : this(path, null)
        {
        }

        [SerializationConstructor]
        public LocalizedString(string path, string defaultText)
        {
            this.path = path;
            this.defaultText = defaultText;
        }

        [Key(0)]
        public string Path => path;

        [Key(1)]
        public string DefaultText => defaultText;

        /// <summary>
        /// The text given to the Initialize callback last; null before the first Initialize.
        /// </summary>
        [IgnoreMember]
        public string Text { get; private set; }

        /// <summary>
        /// True from an Initialize that found the Localizer and a path until Dispose.
        /// </summary>
        [IgnoreMember]
        public bool IsPrepared => subscription != null;

        public LocalizedString Clone()
        {
            return new LocalizedString(path, defaultText);
        }

        /// <summary>
        /// Calls onTextChanged now with the text and again whenever the pack changes. Without a
        /// Localizer or a path nothing happens and IsPrepared stays false, so it can be called again later.
        /// </summary>
        public void Initialize(Action<string> onTextChanged)
        {
            var current = Localizer.Instance;
            if (current == null || string.IsNullOrEmpty(path)) return;

            Dispose();
            localizer = current;
            this.onTextChanged = onTextChanged;
            subscription = current.OnCurrentLocalizationPackChanged.Subscribe(_ => UpdateText());
            UpdateText();
        }

        public string GetTextOneTime()
        {
            if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("LocalizedString has no path.");
            return GetTextOneTime(defaultText ?? path);
        }

        /// <summary>
        /// The text of the current pack, then of the fallback pack, then fallback. Throws when the
        /// Localizer is not initialized.
        /// </summary>
        public string GetTextOneTime(string fallback)
        {
            var current = Localizer.Instance ?? throw new InvalidOperationException("ORLL Localizer is not initialized.");
            return current.GetTextByPath(path, fallback);
        }

        /// <summary>
        /// Stops the updates; Initialize may be called again.
        /// </summary>
        public void Dispose()
        {
            subscription?.Dispose();
            subscription = null;
            onTextChanged = null;
            localizer = null;
        }

        private void UpdateText()
        {
            Text = localizer.GetTextByPath(path, defaultText ?? path);
            onTextChanged?.Invoke(Text);
        }
    }
}
