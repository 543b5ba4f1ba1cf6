/*
 * Shows an on-screen prompt for the current action: a HUD box holding the act button's sprite and
 * the localized verb, placed over the action's trigger object. Assigning CurrentActionInfo
 * rebuilds a queue of fade commands. LateUpdate works through that queue one command at a time: it
 * fades the box out, swaps in the new text and position, then fades the box back in. Every frame
 * the box and text take their default colors with alpha scaled by the current fade, and the box
 * follows the trigger's viewport point scaled to the canvas.
 */
using System.Collections.Generic;
using ORLL;
using Seldemex.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace JalneNix.Operation
{
    public class ActionNavigator : MonoBehaviour
    {
        [SerializeField] private RectTransform NavigationBox;
        [SerializeField] private TextMeshProUGUI NavigationText;
        [SerializeField] private Camera MainCamera;
        [SerializeField] private RectTransform HUDCanvas;
        [SerializeField] private bool SnapToInteger = true;

        [SerializeField] private InputReceiver inputReceiver;

        private PlayerSystem playerSystem;
        protected PlayerSystem PlayerSystem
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

        private ActionInfo currentActionInfo;

        public ActionInfo CurrentActionInfo
        {
            get => currentActionInfo;
            // Only a changed reference rebuilds the queue, so assigning the same ActionInfo every
            // frame does not restart the animation.
            set
            {
                if (currentActionInfo != value)
                {
                    currentActionInfo = value;
                    UpdateActionInfo();
                }
            }
        }

        private float CurrentFade;

        /// <summary>
        /// Only index 0 is processed. A fade command stays there until it completes, so the
        /// commands behind it wait.
        /// </summary>
        private readonly List<FadeCommand> FadeCommandQueue = new List<FadeCommand>();

        /// <summary>
        /// Scales the fade-out step. UpdateActionInfo sets it to 4 when a new prompt follows and to
        /// 1 when the prompt is only hidden.
        /// </summary>
        private float FadeOutSpeed = 1.0f;
        private ILocalizationUnitHandle Handle;
        private static readonly string VerbLocalizationPath = "Action/Default";

        private Image NavigationBoxImage;
        private Color NavigationBoxImageDefaultColor;

        private Color NavigationTextDefaultColor;

        private Vector3 TargetPosition;

        private void Start()
        {
            NavigationBoxImage = NavigationBox.GetComponent<Image>();
            NavigationBoxImageDefaultColor = NavigationBoxImage.color;

            NavigationTextDefaultColor = NavigationText.color;

            UpdateActionInfo();

            if (!MainCamera)
            {
                MainCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            if (FadeCommandQueue.Count > 0)
            {
                switch (FadeCommandQueue[0])
                {
                    case FadeCommand.FadeIn:
                        CurrentFade = Seldemex.Utilities.Math.UnscaledLerp(CurrentFade, 1.0f, 0.1f);

                        // The approach is cut off at 0.99 and snapped to 1, so the command
                        // finishes in a finite number of frames.
                        if (CurrentFade >= 0.99f)
                        {
                            CurrentFade = 1.0f;
                            FadeCommandQueue.RemoveAt(0);
                        }

                        break;
                    case FadeCommand.FadeOut:
                        CurrentFade =
                            Seldemex.Utilities.Math.UnscaledLerp(CurrentFade, 0.0f, 0.1f * FadeOutSpeed);

                        if (CurrentFade <= 0.01f)
                        {
                            CurrentFade = 0.0f;
                            FadeCommandQueue.RemoveAt(0);
                        }

                        break;
                    case FadeCommand.UpdateMessage:
                        // Text and target position change only here, after the queued fade-out has
                        // completed. Without a trigger object the old message stays, but the
                        // command is still consumed.
                        if (currentActionInfo != null && currentActionInfo.Trigger)
                        {
                            TargetPosition = currentActionInfo.Trigger.transform.position;

                            // The new handle is requested before the old one is disposed;
                            // OnDestroy releases whichever handle is current.
                            var previousHandle = Handle;
                            Handle = Localizer.Instance.RequestUnitHandleWithFallback(VerbLocalizationPath);
                            previousHandle?.Dispose();
                            // The verb is both the localization key and the fallback text. For key
                            // 2 the Act2 binding sprite is prefixed, followed by a space.
                            NavigationText.text =
                                inputReceiver.GetPhysicalKeySprite(InputReceiver.GetActButtonId(currentActionInfo
                                    .Key)) + " " + (Handle?.GetText(currentActionInfo.Verb, currentActionInfo.Verb) ?? "");
                        }

                        FadeCommandQueue.RemoveAt(0);
                        break;
                }
            }

            NavigationBoxImage.color = SetAlpha(NavigationBoxImageDefaultColor, CurrentFade);
            NavigationText.color = SetAlpha(NavigationTextDefaultColor, CurrentFade);

            // Viewport coordinates run 0 to 1 for on-screen points, so scaling by sizeDelta gives
            // canvas units: a trigger at the screen centre on an 800x600 canvas lands at (400,
            // 300).
            Vector2 viewportPosition = MainCamera.WorldToViewportPoint(TargetPosition) * HUDCanvas.sizeDelta;
            if (SnapToInteger)
            {
                viewportPosition.x = Mathf.Round(viewportPosition.x);
                viewportPosition.y = Mathf.Round(viewportPosition.y);
            }
            NavigationBox.anchoredPosition = viewportPosition;
        }

        private void OnDestroy()
        {
            Handle?.Dispose();
        }

        private void UpdateActionInfo()
        {
            // Hiding clears pending commands and fades out at normal speed. Showing fades out four
            // times as fast, then updates the message and fades in, so switching between actions
            // briefly blinks the box.
            if (currentActionInfo == null || !currentActionInfo.TriggedByButton)
            {
                FadeCommandQueue.Clear();
                FadeOutSpeed = 1.0f;
                FadeCommandQueue.Add(FadeCommand.FadeOut);
            }
            else
            {
                FadeCommandQueue.Clear();
                FadeOutSpeed = 4.0f;
                FadeCommandQueue.Add(FadeCommand.FadeOut);


                FadeCommandQueue.Add(FadeCommand.UpdateMessage);
                FadeCommandQueue.Add(FadeCommand.FadeIn);
            }
        }

        private Color SetAlpha(Color source, float a)
        {
            // Multiplies rather than replaces alpha: a default alpha of 0.8 at fade 0.5 is drawn
            // at 0.4.
            source.a *= a;
            return source;
        }

        private enum FadeCommand
        {
            FadeIn,
            FadeOut,
            UpdateMessage
        }
    }
}
