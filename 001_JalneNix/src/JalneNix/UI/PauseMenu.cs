/*
 * Opens and closes the pause menu. Opening activates the root, takes the BGM suppression lock, and
 * in parallel shows the status panel and enters the default menu group. Closing releases the lock,
 * deactivates all menu groups and hides the panel. A shared flag refuses new open or close
 * requests while either one runs, and the HUD's context stream keeps CurrentContext current.
 */
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;
using JalneNix.MainSystems.Save;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class PauseMenu : MonoBehaviour
    {
        [SerializeField] private HUDManager _HUDManager;
        [SerializeField] private GameObject pauseMenuRoot;

        [SerializeField] private global::Skeu.SkeuMenuGroup defaultMenuGroup;
        [SerializeField] private global::Skeu.SkeuAnimatableGroup statusPanel;
        

        public GameContext CurrentContext = null;

        bool isActivationOngoing;

        void Start()
        {

            _HUDManager.UpdateContext.Subscribe(a =>
            {
                CurrentContext = a;
                UpdateContext();
            });

            // One frame after Start the close path runs, which deactivates the menu groups and
            // hides the status panel.
            Observable.NextFrame().Subscribe(_ => { CloseMenu(); });
        }

        void Update()
        {

        }

        void UpdateContext()
        {
            
        }

        /// <summary>
        /// Returns false without acting while an open or close is in progress. True means the open
        /// has started, not that it has finished.
        /// </summary>
        public bool ShowMenu()
        {
            if (isActivationOngoing) return false;
            ShowMenuAsync().Forget();
            return true;
        }

        private async Cysharp.Threading.Tasks.UniTask ShowMenuAsync()
        {
            try
            {
                isActivationOngoing = true;
                pauseMenuRoot.SetActive(true);

                var system = SubsystemManager.GetSystem<BGMSystem>();
                // The lock is keyed by this component, and CloseMenuAsync and OnDestroy unlock
                // with the same key.
                system.SuppressionEffect.Lock(this);
                
                var showTask = statusPanel.ShowAsync();
                await Cysharp.Threading.Tasks.UniTask.WhenAll(showTask, global::Skeu.SkeuManager.Instance.EnterMenuGroupAsync(this.defaultMenuGroup));

            }
            catch (System.OperationCanceledException e)
            {
                Debug.LogError(e);
                // Cancellation is logged and rethrown, and finally still clears the flag so that
                // later requests are accepted.
                throw;
            }
            finally
            {
                isActivationOngoing = false;
            }
        }

        public bool CloseMenu()
        {
            if (isActivationOngoing) return false;
            // Also refused while the Skeu manager reports that it is locked.
            if (global::Skeu.SkeuManager.Instance && global::Skeu.SkeuManager.Instance.IsLocked) return false;
            CloseMenuAsync().Forget();
            return true;
        }

        private async Cysharp.Threading.Tasks.UniTask CloseMenuAsync()
        {
            isActivationOngoing = true;
            
            var system = SubsystemManager.GetSystem<BGMSystem>();
                system.SuppressionEffect.Unlock(this);
                
            // Both tasks start before the try, so they run in parallel and are awaited together.
            var deactivateTask = global::Skeu.SkeuManager.Instance.DeactivateAllMenuGroups();
            var hideTask = statusPanel.HideAsync();
            try
            {
                await Cysharp.Threading.Tasks.UniTask.WhenAll(deactivateTask, hideTask);
            }
            catch (System.OperationCanceledException e)
            {
                Debug.LogError(e);
                throw;
            }
            finally
            {
                isActivationOngoing = false;
            }
        }

        private void OnDestroy()
        {
            SubsystemManager.GetSystem<BGMSystem>().SuppressionEffect.Unlock(this);
        }
    }
}
