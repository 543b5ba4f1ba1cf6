/*
 * Fills a TextMeshPro label with a localized format string that names the submit and cancel inputs
 * as embedded sprites. The text is rebuilt when the localized string changes and, with an Input
 * System based Skeu module, when the active input device changes. The control scheme for that
 * device selects which binding sprites are shown.
 */
using UnityEngine;
using ORLL.Unity;
using JalneNix.Skeu;
using Skeu;
using TMPro;
using UniRx;
using UnityEngine.InputSystem;

namespace JalneNix.UI.Skeu {
    public class UISkeuInputNavigation : MonoBehaviour {
        [SerializeField]
        private JalneNix.InputSystem.InputControlSchemeSwitch schemeSwitch;

        [SerializeField]
        private ORLL.Unity.LocalizedString displayFormat;

        [SerializeField]
        private TMP_SpriteAsset spriteAsset;

        private TextMeshProUGUI targetText;
        private string currentScheme = default;

        private void Start() {
            if (!targetText) {
                targetText = GetComponent<TextMeshProUGUI>();
            }

            // The callback runs UpdateText whenever the localized format is ready or changes, and
            // OnDestroy disposes it.
            displayFormat.Initialize(_ => UpdateText());

            var inputModule = SkeuManager.Instance.InputModule;

            if (inputModule is InputSystemSkeuInputModule inputSystemSkeuInput) {
                schemeSwitch.OnDeviceChanged().Subscribe(device => {
                    // The scheme is looked up from the module's action asset for the new device.
                    // It stays default until the first device change, so earlier text uses no
                    // particular scheme.
                    currentScheme = schemeSwitch.GetDeviceScheme(inputSystemSkeuInput.ActionsAsset,
                        device);
                    UpdateText();
                });
            }
        }

        private void OnEnable() {
        }

        private void OnDestroy() {
            displayFormat.Dispose();
        }

        private void Update() {
        }

        private void UpdateText() {
            if (!targetText) return;

            if (SkeuManager.Instance.InputModule is InputSystemSkeuInputModule inputModule) {
                var submit = GetInputDisplayString(inputModule.SubmitAction);
                var cancel = GetInputDisplayString(inputModule.CancelAction);

                // The format receives the submit text as {0} and the cancel text as {1}, with null
                // replaced by an empty string.
                targetText.text = string.Format(displayFormat.Text, submit ?? "", cancel ?? "");
            }
        }

        private string GetInputDisplayString(InputAction action) {
            return InputBindingSpriteUtility.GetSpriteEmbeddedText(action, spriteAsset.spriteCharacterTable,
                currentScheme);
        }
    }
}
