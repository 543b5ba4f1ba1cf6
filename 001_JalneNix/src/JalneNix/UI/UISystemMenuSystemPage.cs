/*
 * Handles the system page's reload and return-to-title buttons. Each one locks menu operation,
 * fades the screen in over one second in unscaled mode, then asks MainSystem to reload or go back
 * to the title. A cancelled fade is suppressed, so the reload or title change still happens.
 */
using Cysharp.Threading.Tasks;
using Skeu;
using UnityEngine;

namespace JalneNix.UI
{
    public class UISystemMenuSystemPage : MonoBehaviour
    {
        [SerializeField] private UIFade fade;

        public void ButtonReload()
        {
            InternalReload().Forget();
        }

        public void ButtonReturnToTitle()
        {
            InternalReturnToTitle().Forget();
        }

        private async UniTaskVoid InternalReload()
        {
            SkeuManager.Instance.LockOperation();
            
            await fade.FadeIn(1f, UpdateMode.Unscaled).SuppressCancellationThrow();
            
            MainSystem.Instance.Reload();
        }
        
        private async UniTaskVoid InternalReturnToTitle()
        {
            SkeuManager.Instance.LockOperation();
            
            await fade.FadeIn(1f, UpdateMode.Unscaled).SuppressCancellationThrow();
            
            MainSystem.Instance.BackToTitle();
        }
    }
}
