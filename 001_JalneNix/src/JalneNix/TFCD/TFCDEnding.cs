/*
 * Runs the ending screen. It fades in on Start, opens a share page in the browser on request, and
 * on GoTitle fades out and then loads the Title scene. Once GoTitle runs, both actions are
 * ignored, so repeated clicks do not start a second fade.
 */
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalneNix.TFCD
{
    public class TFCDEnding : MonoBehaviour
    {
        [SerializeField]
        private JalneNix.EventSystem.Fade Fade;

        bool IsInteractionFreezed;

        public void Tweet()
        {
            if (!IsInteractionFreezed)
            {
                Application.OpenURL("https://twitter.com/intent/tweet?hashtags=%E5%9C%B0%E4%B8%8B%E6%A5%BC,Chikaro%2C");
            }
        }

        public void GoTitle()
        {
            if (!IsInteractionFreezed)
            {
                IsInteractionFreezed = true;

                Fade.Show(0.5f).Subscribe(_ => { }, () =>
                {
                    SceneManager.LoadScene("Title");
                });
            }
        }

        void Start()
        {
            Fade.Hide(0.5f);
        }
    }
}
