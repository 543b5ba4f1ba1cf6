/*
 * Shows an opening canvas only the first time a save context is used. Initialize reads a bool flag
 * from the save system's game context. If the flag is missing or false, it stores true, turns the
 * canvas on and parents it to the HUD camera. Otherwise it hides the canvas. Initialize finishes
 * its work before returning a completed task, and it does anything at most once per instance.
 */
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using UnityEngine;

namespace JalneNix.UI.Instant {
    public class OpeningAnimation : MonoBehaviour, IInitializable {
        private static readonly string PlayFlagKey = "OpeningAnimationPlayed";

        [SerializeField]
        private GameObject OpeningCanvas;

        private SaveSystem saveSystem = null;

        public SaveSystem SaveSystem {
            get {
                if (saveSystem == null) {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }

                return saveSystem;
            }
        }

        private bool IsInitialized = false;

        public UniTask Initialize() {
            // A disabled component returns before marking itself initialized, so a later call made
            // while it is enabled still does the work.
            if (!isActiveAndEnabled) {
                return UniTask.CompletedTask;
            }

            if (IsInitialized) return UniTask.CompletedTask;
            IsInitialized = true;

            GameContext context = SaveSystem.GameContext;

            bool flag = false;
            if (context.HasKeyBool(PlayFlagKey)) {
                flag = context.GetBool(PlayFlagKey);
            }

            // The flag is written before the canvas is shown, so the opening plays once per save
            // context. The local position (0,0,1) puts the canvas one unit along the HUD camera's
            // local z axis.
            if (!flag) {
                context.SetBool(PlayFlagKey, true);
                OpeningCanvas.SetActive(true);

                OpeningCanvas.transform.parent = SubsystemManager.GetSystem<CameraManager>()
                    .HUDCameraTransform;
                OpeningCanvas.transform.localPosition = new Vector3(0, 0, 1);
            } else {
                OpeningCanvas.SetActive(false);
            }

            return UniTask.CompletedTask;
        }

        // Start is called before the first frame update
        void Start() {
        }

        // Update is called once per frame
        void Update() {
        }
    }
}
