/*
 * Coroutines that cover a screen change with a fading overlay and a wait panel. Activate fades the
 * cover in, then, unless told to skip this, turns the panel on and fades the cover out again,
 * leaving the panel visible. Deactivate sets the progress to 1 and, if the panel is on, fades the
 * cover in, turns the panel off and fades it out again. Update eases the progress bar toward the
 * target each frame. Unscaled time lets the fades run while the time scale is zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class WaitPanelController : MonoBehaviour
    {
        [SerializeField] private GameObject WaitPanel;

        [SerializeField] private Image ProgressBar;

        [SerializeField] private Animator WaitAnimation;
        [SerializeField] private Image FadeCover;
        /// <summary>
        /// Alpha change per second of real time. With 2, each fade takes about 0.5 seconds. It must
        /// be positive, or the fade loops never end.
        /// </summary>
        [SerializeField] private float FadeSpeed;

        /// <summary>
        /// The fill that Update eases the progress bar toward. It is set by SetProgress and reset
        /// by Activate and InternalActivate.
        /// </summary>
        private float TargetProgress = 0;
        private float WaitPanelOpacity = 0;
        /// <summary>
        /// Set only by InternalActivate and cleared by InternalDeactivate. Deactivate checks it to
        /// decide whether to fade the cover in first.
        /// </summary>
        private bool waitPanelActivated = false;

        public IEnumerator Activate(bool omitted = false)
        {
            var fade = 0f;
            WaitPanel.SetActive(false);
            ProgressBar.fillAmount = 0;
            TargetProgress = 0;


            while (true)
            {
                fade += Time.unscaledDeltaTime * FadeSpeed;
                var c = FadeCover.color;
                c.a = fade;
                FadeCover.color = c;

                if (fade >= 1) break;
                yield return null;
            }

            fade = 1;


            // When the step is skipped, the cover stays fully opaque and the panel stays off. A
            // later Deactivate then skips the fade-in and only fades the cover out.
            if (omitted) yield break;

            InternalActivate();

            while (true)
            {
                fade -= Time.unscaledDeltaTime * FadeSpeed;
                var c = FadeCover.color;
                c.a = fade;
                FadeCover.color = c;

                if (fade <= 0) break;
                yield return null;
            }
        }


        //Call when transition finished
        public IEnumerator Deactivate()
        {
            // The fade-in starts from alpha 0 whatever the cover shows now. The fade-out always
            // starts from 1.
            var fade = 0f;

            TargetProgress = 1;

            if (waitPanelActivated)
            {
                while (true)
                {
                    fade += Time.unscaledDeltaTime * FadeSpeed;
                    var c = FadeCover.color;
                    c.a = fade;
                    FadeCover.color = c;

                    if (fade >= 1) break;
                    yield return null;
                }

                InternalDeactivate();
            }

            fade = 1;

            while (true)
            {
                fade -= Time.unscaledDeltaTime * FadeSpeed;
                var c = FadeCover.color;
                c.a = fade;
                FadeCover.color = c;

                if (fade <= 0) break;
                yield return null;
            }
        }

        private void InternalActivate()
        {
            Debug.Log("WaitPanel Activated");
            WaitPanel.SetActive(true);
            ProgressBar.fillAmount = 0;
            TargetProgress = 0;
            // Unscaled mode lets the wait animation play while the time scale is zero.
            WaitAnimation.updateMode = AnimatorUpdateMode.UnscaledTime;
            waitPanelActivated = true;
        }


        public void SetProgress(float progress)
        {
            TargetProgress = progress;
        }

        /// <summary>
        /// Calling this directly hides the panel without any cover fade.
        /// </summary>
        public void InternalDeactivate()
        {
            Debug.Log("WaitPanel Deactivated");
            WaitPanel.SetActive(false);
            waitPanelActivated = false;
        }

        private void Start()
        {
        }

        private void Update()
        {
            // This moves 10% of the remaining gap on each frame, so the speed depends on the frame
            // rate. For example, going from 0 toward 1 gives 0.1 after one frame and 0.19 after
            // two.
            ProgressBar.fillAmount = Mathf.Lerp(ProgressBar.fillAmount, TargetProgress, 0.1f);
        }
    }
}
