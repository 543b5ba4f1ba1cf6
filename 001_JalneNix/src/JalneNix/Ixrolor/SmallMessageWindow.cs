/*
 * Runs a dialog window as a small state machine polled in Update. Open, Show and Close only store
 * a callback and switch state. Update then fades the window in or out, scrolls the message with
 * optional skip and speed-up input, waits for a key after the text completes, and invokes the
 * stored callback when that phase ends. Face sprites load asynchronously and are cancelled when
 * superseded. Every frame the visible text is rebuilt with the window's fade applied to its base
 * colour and to any inline colour tags.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AK.Wwise;
using Ixrolor.Dialog;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace JalneNix.Ixrolor
{
    public class SmallMessageWindow : MessageWindowBase
    {
        [SerializeField] private InputActionReference accelAction;
        [SerializeField] private InputActionReference skipAction;
        [SerializeField] private Image messageWindow;
        [SerializeField] private Text messageText;
        [SerializeField] private Text speakerNameText;
        [SerializeField] private Image faceImage;
        [SerializeField] private AudioSource scrollSoundSource;
        [SerializeField] private GameObject cursor;
        [SerializeField] private TextEffectHost textEffect;
        [SerializeField] private Switch defaultScrollSwitch;
        [SerializeField] private AK.Wwise.Event evScroll;

        [SerializeField] private string accelButton = "Fire1";
        [SerializeField] private string skipButton = "Fire2";
        [SerializeField] private float fadeSpeed = 4f;

        /// <summary>
        /// Upper bound for the window image's alpha: WindowFade 1 gives 0.45 with the default.
        /// </summary>
        [SerializeField] private float windowDefaultFade = 0.45f;
        /// <summary>
        /// Scroller positions advanced per second of unscaled time; holding accel multiplies this
        /// by five.
        /// </summary>
        [SerializeField] private float speakSpeed = 20.0f;

        /// <summary>
        /// Minimum seconds between two scroll sounds, so fast scrolling does not retrigger them
        /// every frame.
        /// </summary>
        [SerializeField] private float scrollSoundMinimumInterval = 0.04f;
        /// <summary>
        /// Seconds after the text completes before the cursor appears and input can advance.
        /// </summary>
        [SerializeField] private float cursorDelay = 0.5f;

        private enum MessageWindowState
        {
            None,
            Closed,
            Opening,
            Opened,
            Speaking,
            Spoke,
            Closing
        }

        private MessageWindowState State { get; set; }
        /// <summary>
        /// Callback for the current phase; it is copied and cleared before being invoked, so it
        /// runs once even if it calls Show, Open or Close.
        /// </summary>
        private Action OnNext { get; set; }

        private DialogShowMessageSettings CurrentSettings { get; set; }

        private float scrollSoundLatestPlayedTime;

        private float spokeTime;
        private float windowFade;

        /// <summary>
        /// Scales the window image alpha by windowDefaultFade, e.g. 0.5 gives 0.225, and re-applies
        /// the fade to the text so both fade together.
        /// </summary>
        private float WindowFade
        {
            get => windowFade;
            set
            {
                windowFade = value;
                var windowColor = messageWindow.color;
                windowColor.a = value * windowDefaultFade;
                messageWindow.color = windowColor;
                ApplyFadeToMessage();
            }
        }

        private JalneNix.UI.RichTextScroller CurrentScroller { get; set; }

        /// <summary>
        /// Frame of the last Show; an accel press in that same frame is ignored, so the press that
        /// advanced the previous message does not speed up the new one.
        /// </summary>
        private int onNextFrame;
        private bool accelPressedOnThisMessage;

        private string messageTextContent = "";

        private string MessageTextContent
        {
            set
            {
                messageTextContent = value;
                ApplyFadeToMessage();
            }
        }
        
        /// <summary>
        /// Rebuilds the displayed text from messageTextContent on each call, so alphas never
        /// compound. Each &lt;color=#RRGGBB&gt; tag gets the fade appended as alpha, e.g. at fade 1
        /// &lt;color=#FF0000&gt; becomes &lt;color=#FF0000FF&gt;. Each &lt;color=#RRGGBBAA&gt; tag
        /// has its alpha multiplied, e.g. AA=80 at fade 0.5 gives 128/255*0.5*255 = 64, written 40.
        /// Tags of other lengths are left as they are.
        /// </summary>
        private void ApplyFadeToMessage()
        {
            var messageColor = messageText.color;
            messageColor.a = windowFade;
            messageText.color = messageColor;

            int cursor = 0;

            string text = messageTextContent ?? "";

            while (cursor < text.Length)
            {
                int idx = text.IndexOf("<color=#", cursor);
                if (idx == -1) break;

                idx += "<color=#".Length;

                int end = text.IndexOf(">", idx);
                if (end == -1) break;

                // Resume after this tag's closing bracket so the same tag is not found again.
                cursor = end + 1;

                int len = end - idx;
                string current = text.Substring(idx, len);

                int alpha = Mathf.RoundToInt(Mathf.Clamp01(windowFade) * 255);
                string appendHex = alpha.ToString("X2");

                if (len == 6)
                {
                    text = text.Insert(idx + len, appendHex);
                    // The two inserted digits shift the bracket right, so the cursor moves past
                    // them too.
                    cursor += 2;
                }
                else if (len == 8)
                {
                    float currentAlpha = Convert.ToInt32(text.Substring(idx + len - 2, 2), 16) / 255.0f;

                    alpha = Mathf.RoundToInt(Mathf.Clamp01(windowFade * currentAlpha) * 255);
                    appendHex = alpha.ToString("X2");

                    text = text.Substring(0, idx + len - 2) + appendHex + text.Substring(idx + len);
                }
            }

            messageText.text = text;
        }

        private CancellationTokenSource FaceSpriteLoadingCancellation { get; set; }

        private void Start()
        {
            State = MessageWindowState.Closed;
            accelAction.action.Enable();
            skipAction.action.Enable();
        }

        private void OnDestroy()
        {
            accelAction.action.Dispose();
            skipAction.action.Dispose();
        }

        public override void Open(Action onNext)
        {
            // With no scroller, Update shows empty text while the window fades in.
            CurrentSettings = null;
            CurrentScroller = null;
            SetState(MessageWindowState.Opening, onNext);
        }

        public override void Close(Action onNext)
        {
            CancelCurrentFaceSpriteLoading();

            SetFaceSprite(null);
            speakerNameText.text = null;

            SetState(MessageWindowState.Closing, onNext);
        }

        public override void Show(JalneNixRegularDialogShowMessageSettings settings, Action onNext)
        {
            // Any callback still pending from the previous phase runs before it is replaced.
            OnNext?.Invoke();

            CurrentSettings = settings;

            CurrentScroller = new JalneNix.UI.RichTextScroller(settings.Message, JalneNix.UI.TextScrollerLayoutingType.Hidden);

            speakerNameText.text = settings.SpeakerInfo?.DisplayName;

            textEffect.SetEffectMask(settings.TextEffect);

            SetScrollSwitch(settings);

            // Reset per message: speed-up needs a fresh press after this frame.
            accelPressedOnThisMessage = false;
            onNextFrame = Time.frameCount;

            CancelCurrentFaceSpriteLoading();
            FaceSpriteLoadingCancellation = new CancellationTokenSource();

            LoadFaceSpriteAsync(settings, FaceSpriteLoadingCancellation.Token).Forget();

            SetState(MessageWindowState.Speaking, onNext);
        }

        private void CancelCurrentFaceSpriteLoading()
        {
            // Cancels a load that is still running so its late result cannot overwrite the new
            // face.
            if (FaceSpriteLoadingCancellation is { IsCancellationRequested: false })
            {
                FaceSpriteLoadingCancellation.Cancel();
            }
        }

        private void SetScrollSwitch(JalneNixRegularDialogShowMessageSettings settings)
        {
            if (settings.SpeakerInfo != null)
            {
                // A speaker switch for the current face takes precedence; otherwise the window's
                // default switch is set, and if neither is valid nothing is set.
                var customSwitch = settings.SpeakerInfo.GetCustomParam<Switch>(AddressableSpeakerInfo.p_DialogScrollSwitch, settings.Face);
                if (customSwitch != null && customSwitch.IsValid())
                {
                    customSwitch.SetValue(gameObject);
                    return;
                }
            }

            if (defaultScrollSwitch.IsValid())
            {
                defaultScrollSwitch.SetValue(gameObject);
            }
        }

        private async Task LoadFaceSpriteAsync(DialogShowMessageSettings settings, CancellationToken cancellationToken)
        {
            Sprite sprite = null;

            if (settings.SpeakerInfo != null)
            {
                sprite = await settings.SpeakerInfo.GetFaceSpriteAsync(settings.Face, cancellationToken);
            }

            // Checked after the await so a superseded or closed message does not get its face
            // replaced by a slower earlier load.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            SetFaceSprite(sprite);
        }

        private void SetFaceSprite(Sprite sprite)
        {
            faceImage.sprite = sprite;

            // A clear colour hides the image, which would otherwise draw a plain rectangle with no
            // sprite.
            if (sprite != null)
            {
                faceImage.color = Color.white;
            }
            else
            {
                faceImage.color = Color.clear;
            }
        }

        private void SetState(MessageWindowState s, Action onNext)
        {
            OnNext = onNext;
            State = s;
        }

        private void Update()
        {
            // triggered is true only in the frame of a press; the hold values below track a held
            // button with a 0.5 threshold.
            var accelPressed = accelAction.action.triggered;
            var skipPressed = skipAction.action.triggered;

            var accelHold = accelAction.action.ReadValue<float>() > 0.5f;
            var skipHold = skipAction.action.ReadValue<float>() > 0.5f;
            
            switch (State)
            {
                case MessageWindowState.None:
                case MessageWindowState.Closed:
                case MessageWindowState.Opened:
                    break;

                case MessageWindowState.Opening:

                    // With fadeSpeed 4, a full fade from 0 takes a quarter second of unscaled
                    // time, unaffected by time scale.
                    WindowFade += fadeSpeed * Time.unscaledDeltaTime;

                    if (WindowFade >= 1f)
                    {
                        WindowFade = 1f;

                        // Copy the callback before SetState clears it, then invoke it last so it
                        // can start the next phase.
                        var onNextCopy = OnNext;
                        SetState(MessageWindowState.Opened, null);

                        onNextCopy?.Invoke();
                    }

                    break;

                case MessageWindowState.Speaking:

                    if (!accelPressedOnThisMessage)
                    {
                        if (accelPressed)
                        {
                            if (Time.frameCount > onNextFrame)
                            {
                                accelPressedOnThisMessage = true;
                            }
                        }
                    }
                    
                    // Integer scroller position before this frame's advance, compared below to
                    // detect that the visible text grew.
                    var previousLenHint = Mathf.FloorToInt(CurrentScroller.Position);
                    
                    // Holding skip completes the text at once and wins over speed-up, and auto
                    // mode ignores both. Speed-up needs a press made during this message and lasts
                    // only while the button is held.
                    if (!CurrentSettings.AutoMode && CurrentSettings.AllowSkipping && skipHold)
                    {
                        CurrentScroller.Complete();
                    }
                    else if (!CurrentSettings.AutoMode && CurrentSettings.AllowSpeedUp && accelPressedOnThisMessage && accelHold)
                    {
                        CurrentScroller.Update(speakSpeed * Time.unscaledDeltaTime * 5f);
                    }
                    else
                    {
                        CurrentScroller.Update(speakSpeed * Time.unscaledDeltaTime);
                    }

                    if (previousLenHint != Mathf.FloorToInt(CurrentScroller.Position))
                    {
                        // Sounds only when the integer position moved, the audio source is idle
                        // and the minimum interval has passed; the Wwise event is posted
                        // alongside.
                        if (!scrollSoundSource.isPlaying && Time.unscaledTime - scrollSoundLatestPlayedTime > scrollSoundMinimumInterval)
                        {
                            scrollSoundLatestPlayedTime = Time.unscaledTime;
                            scrollSoundSource.Play();

                            evScroll.Post(gameObject);
                        }
                    }

                    if (CurrentScroller.IsCompleted)
                    {
                        spokeTime = Time.unscaledTime;

                        // Manual mode waits for input in Spoke with the same callback; auto mode
                        // advances immediately.
                        if (!CurrentSettings.AutoMode)
                        {
                            SetState(MessageWindowState.Spoke, OnNext);
                        }
                        else
                        {
                            var onNextCopy = OnNext;
                            SetState(MessageWindowState.Opened, null);

                            onNextCopy?.Invoke();
                        }
                    }

                    break;

                case MessageWindowState.Spoke:

                    // The cursor is hidden first and shown again once cursorDelay has passed, so
                    // it stays hidden for the delay and visible after it.
                    if (cursor.activeSelf)
                    {
                        cursor.SetActive(false);
                    }

                    if (Time.unscaledTime - spokeTime >= cursorDelay)
                    {
                        if (!cursor.activeSelf)
                        {
                            cursor.SetActive(true);
                        }
                        // Only fresh presses advance, so holding accel or skip through the text
                        // does not also skip the finished message.
                        if (accelPressed || skipPressed)
                        {
                            if (cursor.activeSelf)
                            {
                                cursor.SetActive(false);
                            }
                            var onNextCopy = OnNext;
                            SetState(MessageWindowState.Opened, null);

                            onNextCopy?.Invoke();
                        }
                    }

                    break;

                case MessageWindowState.Closing:

                    // Mirrors Opening: at fadeSpeed 4 the window fades out in a quarter second.
                    WindowFade -= fadeSpeed * Time.unscaledDeltaTime;

                    if (WindowFade <= 0f)
                    {
                        WindowFade = 0f;

                        var onNextCopy = OnNext;
                        SetState(MessageWindowState.Closed, null);

                        onNextCopy?.Invoke();
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs in every state, so the text follows the scroller and the current fade each
            // frame.
            if (CurrentScroller != null)
            {
                MessageTextContent = CurrentScroller.Scrolled;
            }
            else
            {
                MessageTextContent = "";
            }
        }
    }
}
