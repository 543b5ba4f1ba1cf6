/*
 * Tutorial message subsystem: trigger zones push and pop entries with SetEntry and UnsetEntry, and
 * the entry added last is the one shown. When the top entry changes, the message fades out, a
 * clone of that entry's localized format is swapped in, and the message fades back in. It stays
 * hidden while the current player's operations are locked. Lock changes re-run the update, and
 * input-device changes re-render the key sprites.
 */
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems;
using JalneNix.Operation;
using ORLL.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UITutorial : MonoBehaviour, ISubsystem
    {
        [SerializeField]
        private UIFade fade = null;

        [SerializeField]
        private TextMeshProUGUI messageText = null;

        [SerializeField]
        private InputReceiver inputReceiver = null;

        /// <summary>
        /// Ordered by most recent SetEntry; the last element is the one displayed.
        /// </summary>
        private List<TutorialEntry> entries = new List<TutorialEntry>();

        private LocalizedString currentMessage;

        private TutorialEntry currentEntry;

        private readonly string[] tempKeySprites = new string[4];

        private PlayerSystem playerSystem;

        private PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }

        private void OnDestroy()
        {
            currentMessage?.Dispose();
        }

        public void SetEntry(TutorialEntry entry)
        {
            // A repeated entry is moved to the end instead of being added twice.
            if (entries.Contains(entry)) entries.Remove(entry);
            entries.Add(entry);

            UpdateMessage();
        }

        public void UnsetEntry(TutorialEntry entry)
        {
            if (entries.Contains(entry)) entries.Remove(entry);

            UpdateMessage();
        }

        private void UpdateMessage()
        {
            var last = entries.LastOrDefault();
            // Nothing happens when the top entry is already the one displayed.
            if (last == currentEntry) return;

            UpdateMessageAsync().Forget();
        }

        private async UniTaskVoid UpdateMessageAsync()
        {
            try
            {
                await fade.FadeOut(2, UpdateMode.Unscaled);

                // The top entry is read again after the fade-out, because entries may have changed
                // while it ran.
                var next = entries.LastOrDefault();

                currentMessage?.Dispose();
                currentMessage = null;
                currentEntry = next;

                // With no entry left, the message stays faded out.
                if (currentEntry == null) return;

                // currentEntry is already set, so while locked the message stays hidden; only a
                // lock-state change, subscribed in Start, runs this again to show it.
                if (PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.IsLocked)
                {
                    return;
                }

                // Each display gets its own clone, which is disposed when the next update passes
                // the fade-out, or on destroy.
                currentMessage = currentEntry.messageFormat.Clone();
                currentMessage.Initialize(t =>
                {
                    RefreshMessage();
                });

                await fade.FadeIn(2, UpdateMode.Unscaled);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogException(ex);
                throw;
            }
        }

        private void RefreshMessage()
        {
            if (currentEntry == null || currentMessage == null) return;

            // At most four key sprites are filled, one per keyId, feeding placeholders {0} to {3}.
            // For example, two keyIds fill slots 0 and 1, while slots 2 and 3 keep their earlier
            // values.
            for (int i = 0; i < Mathf.Min(tempKeySprites.Length, currentEntry.keyIds.Length); i++)
            {
                tempKeySprites[i] = inputReceiver.GetPhysicalKeySprite(currentEntry.keyIds[i]);
            }

            messageText.text = string.Format(currentMessage.GetTextOneTime(), tempKeySprites);
        }

        private void Start()
        {
            // Starts at 0, the value that FadeOut leads to.
            fade.SetFadeImmediately(0);

            MainSystem.Instance.InvokeOnInitializedOrImmediatelyIfInitialized(() =>
            {
                PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.OnLockStateChanged.Subscribe(l =>
                {
                    UpdateMessageAsync().Forget();
                }).AddTo(this);
            });

            // A device change re-renders the text so the key sprites match the new device.
            inputReceiver.OnDeviceChanged.Subscribe(_ => RefreshMessage()).AddTo(this);
        }

        private void Update()
        {

        }

        private void ApplyFade()
        {

        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {

        }

        public void DisposeSystem()
        {

        }
    }
}
