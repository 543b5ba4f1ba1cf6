/*
 * Shows or hides a waiting panel behind a fade: the fade covers the screen, the target is switched
 * while covered, then the fade clears.
 */
using Cysharp.Threading.Tasks;
using System;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UIWaitingPanel : MonoBehaviour
    {
        [SerializeField]
        private UIFade fadeBlack = null;

        [SerializeField]
        private GameObject activationTarget = null;

        public async UniTask Show(float speed = 2)
        {
            await fadeBlack.FadeIn(speed, UpdateMode.Unscaled);
            activationTarget.SetActive(true);
            // Not awaited, so Show returns as soon as the target is active, while the fade clears
            // at double speed.
            fadeBlack.FadeOut(speed * 2, UpdateMode.Unscaled).Forget();
        }

        public async UniTask Hide(float speed = 2)
        {
            await fadeBlack.FadeIn(speed * 2, UpdateMode.Unscaled);
            activationTarget.SetActive(false);
            await fadeBlack.FadeOut(speed, UpdateMode.Unscaled);
        }
    }
}
