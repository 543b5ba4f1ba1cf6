/*
 * Progress indicator registered as a subsystem. Callers Add a message and dispose the returned
 * handle when done. The panel fades in while any entry exists and fades out when the last one is
 * removed. It shows the oldest remaining entry's message and re-reads it when the language
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using JalneNix.Localization;
using ORLL;
using ORLL.Unity;
using Skeu;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIProgressPanel : MonoBehaviour, ISubsystem
    {
        [SerializeField] private UIFade fade;
        [SerializeField] private Text label;

        private readonly List<ProgressEntry> keys = new List<ProgressEntry>();

        private bool isVisible;
        private LocalizedString currentMessage;

        private class ProgressEntry
        {
            public LocalizedString Message { get; }

            public ProgressEntry(LocalizedString message)
            {
                Message = message;
            }
        }

        private void Start()
        {
            Localizer.Instance
                .OnCurrentLocalizationPackChanged
                .Subscribe(l =>
                {
                    UpdateMessage(true);
                })
                .AddTo(this);
        }

        public IDisposable Add(LocalizedString message)
        {
            // Each call gets its own entry around a cloned message, so adding the same message
            // twice needs two disposals.
            var key = new ProgressEntry(message.Clone());
            
            var disposable = Disposable.Create(() => Remove(key));
            keys.Add(key);
            UpdateVisibility();

            return disposable;
        }

        private void Remove(ProgressEntry key)
        {
            keys.Remove(key);
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            var newIsVisible = keys.Any();
            
            // The label is refreshed whenever entries remain, even without a visibility change;
            // removing the last entry keeps the old text during the fade-out.
            if(newIsVisible)
            {
                UpdateMessage();
            }

            // Fades start only on a change between empty and non-empty.
            if(isVisible == newIsVisible)
            {
                return;
            }

            isVisible = newIsVisible;

            if(isVisible)
            {
                fade.FadeIn(2f, UpdateMode.Unscaled).Forget();
            }
            else
            {
                fade.FadeOut(2f, UpdateMode.Unscaled).Forget();
            }
        }

        private void UpdateMessage(bool forceUpdate = false)
        {
            // The earliest-added entry that has not been removed supplies the text.
            var m = keys.FirstOrDefault()?.Message;
            if(m == null) return;
            if(forceUpdate || (m != currentMessage))
            {
                label.text = m.GetTextOneTime("");
            }
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register<UIProgressPanel>(this);
        }

        public void InitializeSystem()
        {
        }

        public void DisposeSystem()
        {
        }
    }
}
