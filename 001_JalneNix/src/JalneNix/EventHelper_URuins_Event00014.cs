/*
 * Prepares the digigame canvas and a post-processing volume for a scripted scene. Once MainSystem
 * reports Initialized, the canvas is moved under the HUD injection transform, reset and hidden.
 * Other methods toggle the volume weight and switch to the "Digigame" scene. The canvas is
 * destroyed together with this helper.
 */
using Cysharp.Threading.Tasks;
using Ixrolor;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace JalneNix
{
    public class EventHelper_URuins_Event00014 : MonoBehaviour, IInitializable
    {
        [SerializeField] EventScriptAsset event00014 = null;

        [SerializeField] Canvas digigameCanvas = null;
        [SerializeField] PostProcessVolume ppsForCus = null;

        /// <summary>
        /// Unlike the other helpers, this has no guard against repeat calls, so each call schedules
        /// its own Setup.
        /// </summary>
        public UniTask Initialize()
        {
            if (MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
            {
                Setup().Forget();
            }
            else
            {
                MainSystem.Instance.Status.Where(status => status == MainSystemStatus.Initialized).First().Subscribe(_ =>
                {
                    Setup().Forget();
                });
            }
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Assigning parent keeps the canvas's world position; localPosition and anchoredPosition
        /// are then reset so it lines up with the HUD parent.
        /// </summary>
        async UniTaskVoid Setup()
        {
            var parent = SubsystemManager.GetSystem<CameraManager>().HudCanvasInjectionTransform;
            digigameCanvas.transform.parent = parent;

            var rt = digigameCanvas.GetComponent<RectTransform>();
            rt.localScale = Vector3.one;
            rt.localPosition = Vector3.zero;
            rt.anchoredPosition = Vector2.zero;

            digigameCanvas.gameObject.SetActive(false);


            await UniTask.Yield();

           
        }

        public void ActivatePPS()
        {
            ppsForCus.weight = 1;
        }

        public void DeactivatePPS()
        {
            ppsForCus.weight = 0;
        }

        public void GoDigigameEnding()
        {
            MainSystem.Instance.UnloadAndLoadScene("Digigame");
        }


        private void OnDestroy()
        {
            if (digigameCanvas)
            {
                Destroy(digigameCanvas.gameObject);
            }
        }
    }
}
