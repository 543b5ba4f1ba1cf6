/*
 * Plays the opening event script once per save. On initialization it reads a save flag; if the
 * flag is missing or false, it sets the flag and waits until MainSystem reports Initialized. Then
 * it moves the opening canvas under the HUD injection transform and starts the event. If the
 * opening has already played, the canvas is only hidden. Other methods toggle the canvas and a
 * post-processing volume.
 */
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using JalneNix.Ixrolor;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace JalneNix
{
    public class EventHelper_Uruins_Event00009 : MonoBehaviour, IInitializable
    {
        public static readonly string PlayFlagKey = "OpeningAnimationPlayed";

        [SerializeField] Canvas openingCanvas = null;
        [SerializeField] global::Ixrolor.EventScriptAsset targetEventAsset = null;
        [SerializeField] PostProcessVolume ppsForCus = null;

        bool isInitialized = false;

        public void ActivateOpeningCanvas()
        {
            openingCanvas.gameObject.SetActive(true);
        }

        public void DeactivateOpeningCanvas()
        {
            openingCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Weight 1 applies the volume fully and weight 0 turns it off.
        /// </summary>
        public void ActivatePPS()
        {
            ppsForCus.weight = 1;
        }

        public void DeactivatePPS()
        {
            ppsForCus.weight = 0;
        }

        /// <summary>
        /// Calling this again does nothing. The flag is written before the event plays, so an
        /// opening that is cut short is not shown again.
        /// </summary>
        public UniTask Initialize()
        {
            if (isInitialized) return UniTask.CompletedTask;
            isInitialized = true;

            var save = SubsystemManager.GetSystem<SaveSystem>().GameContext;
            bool hasPlayed = false;
            if(save.HasKeyBool(PlayFlagKey))
            {
                hasPlayed = save.GetBool(PlayFlagKey, false);
            }

            if (!hasPlayed)
            {
                save.SetBool(PlayFlagKey, true);

                if (MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
                {
                    Setup().Forget();
                }
                else
                {
                    // Where followed by First makes the subscription fire only once, on the first
                    // Initialized status.
                    MainSystem.Instance.Status.Where(status => status == MainSystemStatus.Initialized).First().Subscribe(_ =>
                    {
                        Setup().Forget();
                    });
                }
            }
            else
            {
                openingCanvas.gameObject.SetActive(false);
            }

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The two yields split the work over frames. The canvas is reparented one frame later, and
        /// its RectTransform is reset the frame after that, so it sits at scale one and zero offset
        /// under the HUD parent. The event runs without freezing the game sequence.
        /// </summary>
        async UniTask Setup()
        {

            await UniTask.Yield();

            var parent = SubsystemManager.GetSystem<CameraManager>().HudCanvasInjectionTransform;
            openingCanvas.transform.SetParent(parent);


            await UniTask.Yield();

            var rt = openingCanvas.GetComponent<RectTransform>();
            rt.localScale = Vector3.one;
            rt.anchoredPosition3D = Vector2.zero;

            openingCanvas.gameObject.SetActive(false);

            JalneNixEventScriptPlayer.Instance.Play(new JalneNixEventPlayingOption(targetEventAsset)
            {
                SceneForRuntimeReference = this.gameObject.scene,
                FreezeGameSequence = false
            });
        }

        /// <summary>
        /// The canvas has been moved under another parent, so it is no longer a child of this
        /// object and would not be destroyed along with it.
        /// </summary>
        private void OnDestroy()
        {
            if (openingCanvas)
            {
                Destroy(openingCanvas.gameObject);
            }
        }
    }
}
