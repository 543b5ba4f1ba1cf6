/*
 * Shows dialogue in a small window: it opens and closes the window, types out one message at a
 * time through a RichTextScroller, and shows choice menus. PlayMessage resolves the text
 * (localized if requested), the speaker name and the face sprite. Update then advances the
 * scroller each frame and completes the returned stream once the text is fully shown and Act1 is
 * pressed. When an animator is set, Close only fires its trigger and finishes when
 * OnClosedWithAnimation is called. Face sprites load through Addressables, and Op holds the one
 * handle in use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using JalneNix.EventSystem.Commands;
using System;
using UniRx;
using UnityStandardAssets.CrossPlatformInput;
using JalneNix.UI;
using JalneNix.UI.UIOperation;
using ORLL.Unity;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace JalneNix.EventSystem
{
    public class SmallWindowDialoguePlayer : DialoguePlayer
    {
        [SerializeField] GameObject Window;
        [SerializeField] Text MessageText;
        [SerializeField] float DefaultSpeed;
        [SerializeField] GameObject NextCursor;
        [SerializeField] ProgrammableMenuGroup Switch;
        [SerializeField] Text SpeakerName;
        [SerializeField] Image SpeakerFace;
        [SerializeField] Animator WindowAnimator;
        [SerializeField] string WindowAnimatorCloseTrigger;
        [SerializeField] AudioSource ScrollSoundSource;
        [SerializeField] float ScrollSoundMinimumInterval;

        private float ScrollSoundLastTime;

        private string Message;
        private float ShowRate;

        private bool IsOpened;
        private bool IsMessaging;

        private RichTextScroller CurrentScroller;

        private bool AllowSpeedup = true;
        private bool AllowSkipping = true;

        private AsyncOperationHandle<Sprite> Op;

        /// <summary>
        /// If the window is already open, it is cleared and hidden first. Turning the window off
        /// and then on makes its components get OnDisable and OnEnable even if it was already
        /// active.
        /// </summary>
        public override void Open(StartMessaging command)
        {
            if (IsOpened)
            {
                OnClosedWithAnimation();
            }
            IsOpened = true;
            Window.SetActive(false);
            Window.SetActive(true);
        }

        /// <summary>
        /// Completed by OnClosedWithAnimation or by the next Close call, whichever comes first.
        /// </summary>
        private Subject<Unit> ClosingStream;

        public override IObservable<Unit> Close()
        {
            ClosingStream?.OnCompleted();

            // With an animator and an open window, this only sets the trigger. The returned stream
            // completes when OnClosedWithAnimation is called, and the window stays visible until
            // then.
            if (WindowAnimator)
            {
                if (IsOpened)
                {
                    WindowAnimator.SetTrigger(WindowAnimatorCloseTrigger);
                    ClosingStream = new Subject<Unit>();
                    return ClosingStream;
                }
                else
                {
                    // If the window is already closed, this returns a stream that emits and
                    // completes at the end of the next frame.
                    return Observable.NextFrame(FrameCountType.EndOfFrame);
                }
            }
            else
            {
                if (IsOpened)
                {
                    OnClosedWithAnimation();
                }
                return Observable.NextFrame(FrameCountType.EndOfFrame);
            }
        }

        /// <summary>
        /// Clears the text, the speaker and the face (releasing a loaded sprite), hides the window,
        /// and completes any pending close stream.
        /// </summary>
        public void OnClosedWithAnimation()
        {
            ClearMessage();
            IsOpened = false;
            Window.SetActive(false);
            ClosingStream?.OnCompleted();
        }

        private Subject<Unit> CurrentStream;
        private ORLL.Unity.LocalizedString LatestLocalization;

        public override IObservable<Unit> PlayMessage(ShowMessage command)
        {
            // An unfinished previous message's Subject is disposed, not completed, so its
            // subscribers get no completion.
            if (CurrentStream != null)
            {
                CurrentStream.Dispose();
                CurrentStream = null;
            }

            CurrentStream = new Subject<Unit>();
            ShowRate = 0;
            Message = command.Message;

            if (command.Localized)
            {
                var last = LatestLocalization;
                var localized = command.LocalizedMessage;
                // Message takes whatever Text holds right after Initialize, which is called with
                // an empty callback. The previous localization is disposed only after the new text
                // is read.
                localized.Initialize(s => { });
                Message = localized.Text;
                last?.Dispose();
                LatestLocalization = localized;
            }

            AllowSpeedup = command.AllowSpeedUp;
            AllowSkipping = command.AllowSkipping;

            // Speaker may be "key/name", split at the first slash. For example, "hero/???" looks
            // up "hero" and shows "???". The shown name comes from the name part if present,
            // otherwise from the entry's DefaultName, otherwise from the raw Speaker string.
            string speakerKey = command.Speaker;
            string speakerDisplayName = "";
            if (speakerKey.Contains("/"))
            {
                speakerDisplayName = speakerKey.Substring(speakerKey.IndexOf("/") + 1);
                speakerKey = speakerKey.Substring(0, speakerKey.IndexOf("/"));
            }

            // FirstOrDefault gives null when no entry has the key. In that case the raw Speaker
            // string is shown, no face sprite is found, and the face is hidden.
            var info = EventPlayingEnvironment.SpeakerInfoDictionary.SpeakerInfoList.Where(a => a.Key == speakerKey)
                .FirstOrDefault();

            if (!string.IsNullOrEmpty(speakerDisplayName))
            {
                SpeakerName.text = speakerDisplayName;
            }
            else if (info != null)
            {
                SpeakerName.text = info.DefaultName;
            }
            else
            {
                SpeakerName.text = command.Speaker;
            }

            var face = info?.FaceGraphics.Where(a => a.Key == command.Face).FirstOrDefault();
            var sprite = face?.Sprite;

            // A default handle means no load was ever requested. A load still in progress is only
            // detached, so its result never reaches SpeakerFace. A finished load is kept in lastOp
            // and released only after the new LoadAssetAsync has been issued.
            var lastOp = new AsyncOperationHandle<Sprite>();
            if (!Op.Equals(default(AsyncOperationHandle<Sprite>)))
            {
                if (!Op.IsDone)
                {
                    Op.Completed -= Op_Completed;
                }
                else
                {
                    lastOp = Op;
                }
                Op = new AsyncOperationHandle<Sprite>();
            }

            if (sprite != null)
            {
                Op = sprite.LoadAssetAsync();
                Op.Completed += Op_Completed;
            }
            else
            {
                // With no face sprite, the image is made fully transparent and emptied.
                SpeakerFace.color = new Color(0, 0, 0, 0);
                SpeakerFace.sprite = null;
            }

            if (!lastOp.Equals(default(AsyncOperationHandle<Sprite>)))
            {
                Addressables.Release(lastOp);
            }

            CurrentScroller = new RichTextScroller(Message, TextScrollerLayoutingType.Hidden);
            IsMessaging = true;
            ShowMessageText(0);

            return CurrentStream;
        }

        /// <summary>
        /// The face becomes opaque only if the current Op reports done. The sprite is taken from
        /// the handle passed in.
        /// </summary>
        private void Op_Completed(AsyncOperationHandle<Sprite> obj)
        {
            if (Op.IsDone)
            {
                SpeakerFace.color = Color.white;
            }
            SpeakerFace.sprite = obj.Result;
        }

        /// <summary>
        /// Runs every frame while a message is open. Once the scroller is complete, it shows the
        /// next cursor and ends the message on an Act1 press. Before that, holding Act1 adds a
        /// speed boost when AllowSpeedup is set. Holding Act2 or Jump finishes the scroll at once
        /// when AllowSkipping is set.
        /// </summary>
        private void Update()
        {
            if (IsOpened && IsMessaging)
            {
                float boostSpeed = 0;
                ShowRate += DefaultSpeed;

                if (CurrentScroller.IsCompleted)
                {
                    NextCursor.SetActive(true);
                    if (CrossPlatformInputManager.GetButtonDown("Act1"))
                    {
                        IsMessaging = false;
                        NextCursor.SetActive(false);
                        CurrentStream?.OnCompleted();
                        return;
                    }
                }
                else
                {
                    NextCursor.SetActive(false);
                }

                if (AllowSpeedup && CrossPlatformInputManager.GetButton("Act1"))
                {
                    // The boost equals DefaultSpeed. Example: with DefaultSpeed 30, holding Act1
                    // passes 60 × unscaledDeltaTime to the scroller each frame.
                    boostSpeed = DefaultSpeed;
                }
                if (AllowSkipping)
                {
                    if (CrossPlatformInputManager.GetButton("Act2") || CrossPlatformInputManager.GetButton("Jump"))
                    {
                        CurrentScroller.Complete();
                    }
                }
                ShowRate = Mathf.Clamp(ShowRate, 0, Message.Length);
                ShowMessageText(boostSpeed);
            }
        }

        private void ShowMessageText(float boost)
        {
            string lastText = MessageText.text;
            // Uses unscaled delta time, so scrolling follows real time regardless of frame rate or
            // Time.timeScale.
            MessageText.text = CurrentScroller.Update(Time.unscaledDeltaTime * (DefaultSpeed + boost));
            if (MessageText.text != lastText)
            {
                // The sound plays only if the text changed, the clip is not already playing, and
                // ScrollSoundMinimumInterval seconds have passed since the last play. This keeps
                // fast scrolling from restarting it every frame.
                if (!ScrollSoundSource.isPlaying && Time.unscaledTime - ScrollSoundLastTime > ScrollSoundMinimumInterval)
                {
                    ScrollSoundLastTime = Time.unscaledTime;
                    ScrollSoundSource.Play();
                }
            }
        }

        private void ClearMessage()
        {
            ShowRate = 0;
            Message = "";
            MessageText.text = "";
            SpeakerName.text = "";

            // Follows the same handle rule as PlayMessage: an unfinished load is detached, a
            // finished one is released, and Op is reset to default.
            if (!Op.Equals(default(AsyncOperationHandle<Sprite>)))
            {
                if (!Op.IsDone)
                {
                    Op.Completed -= Op_Completed;
                }
                else
                {
                    Addressables.Release(Op);
                }
                Op = new AsyncOperationHandle<Sprite>();
            }

            SpeakerFace.sprite = null;
            SpeakerFace.color = new Color(0, 0, 0, 0);
        }

        /// <summary>
        /// For localized choices, each LocalizedString is initialized and read, and the previous
        /// one is disposed once the next has been read. The last one is disposed after the loop.
        /// The menu receives plain strings together with onSelected.
        /// </summary>
        public override void ShowSwitch(ShowSwitch command, Action<int> onSelected)
        {
            string[] choices;
            if (!command.Localized)
            {
                choices = command.Choices;
            }
            else
            {
                LocalizedString[] localizedChoices = command.LocalizedChoices;
                choices = new string[localizedChoices.Length];
                LocalizedString last = null;
                for (int i = 0; i < localizedChoices.Length; i++)
                {
                    localizedChoices[i].Initialize(s => { });
                    last?.Dispose();
                    choices[i] = localizedChoices[i].Text;
                    last = localizedChoices[i];
                }
                last?.Dispose();
            }
            Switch.Open( onSelected, choices);
        }

        public override void CloseSwitch()
        {
            Switch.Close();
        }
    }
}
