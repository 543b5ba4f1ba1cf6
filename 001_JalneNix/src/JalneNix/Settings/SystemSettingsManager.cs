/*
 * Drives a language switch from the Localizer's packs. It lists their display names, selects the
 * active pack and shows that pack's name, description and author. Choosing another entry switches
 * the pack, stores its Guid in PlayerPrefs under the localization key and refreshes the text.
 */
using ORLL;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalneNix.Settings
{
    [System.Obsolete("設定ウィンドウのSkeu移行に伴い廃止。UIGameplaySettingsを参照")]
    public class SystemSettingsManager : MonoBehaviour
    {
        [SerializeField]
        Seldemex.Utilities.UITweaks.HorizontalSwitch Language;
        [SerializeField] private Text DisplayNameText;
        [SerializeField] private Text DescriptionText;
        [SerializeField] private Text AuthorNameText;
        [SerializeField] private Text AuthorDescriptionText;

        void Start()
        {
            // Names are built from Packs in order, so an index from the switch maps straight back
            // to Packs[index] in the listener.
            Language.SetItems(Localizer.Instance.Packs.Select(p => p.DisplayName).ToArray());

            // If the current pack is not in the list, no index is selected and the info texts stay
            // unset until the selection changes.
            for (var i = 0; i < Localizer.Instance.Packs.Count; i++)
            {
                if (Localizer.Instance.Packs[i] == Localizer.Instance.CurrentPack)
                {
                    Language.SelectedIndex = i;
                    UpdatePackInfo();
                    break;
                }
            }

            Language.OnSelectedItemChanged.AddListener(index =>
            {
                Localizer.Instance.SwitchPack(Localizer.Instance.Packs[index]);
                UnityEngine.Debug.Log("Save to PlayerPrefs: " + Localizer.Instance.CurrentPack.Guid);
                var pack = Localizer.Instance.CurrentPack;
                PlayerPrefs.SetString(JalneNix.Localization.LocalizationManager.LocalizationPackGuidKey, pack.Guid);
                UpdatePackInfo();
            });
        }

        void UpdatePackInfo()
        {
            var pack = Localizer.Instance.CurrentPack;
            DisplayNameText.text = pack.DisplayName;
            DescriptionText.text = pack.Description;
            AuthorNameText.text = "Author: " + pack.Author;
            AuthorDescriptionText.text = "        " + pack.AuthorDescription;
        }
    }
}
