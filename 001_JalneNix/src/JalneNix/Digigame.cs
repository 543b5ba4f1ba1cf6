/*
 * Starts fully covered and fades the cover out, ignores nextAction for delay seconds of scaled
 * time, then on the first trigger fades the cover back in and loads the title scene.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace JalneNix
{
    public class Digigame : MonoBehaviour
    {
        [SerializeField] private float delay = 5f;
        [SerializeField] private InputActionReference nextAction;
        [SerializeField] private string nextButton = "Act1";
        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private UI.UIFade fadeCover;

        private float startTime;

        private void Start()
        {
            startTime = Time.time;

            fadeCover.SetFadeImmediately(1f);
            fadeCover.FadeOut(2).Forget();
            nextAction.action.Enable();
        }

        private void Update()
        {
            // Example: with delay 5 and Start at Time.time 10, triggers before Time.time 15 are
            // ignored.
            if (Time.time - startTime < delay)
            {
                return;
            }

            if (nextAction.action.triggered)
            {
                GoTitleAsync().Forget();
            }
        }

        private void OnDestroy()
        {
            nextAction.action.Dispose();
        }

        /// <summary>
        /// Set on the first call and never cleared, so further triggers during the fade start no
        /// second scene load.
        /// </summary>
        private bool isOperationFreezed;

        private async UniTaskVoid GoTitleAsync()
        {
            if (isOperationFreezed) return;
            isOperationFreezed = true;

            await fadeCover.FadeIn(0.5f);
            SceneManager.LoadScene(titleSceneName);
        }
    }
}
