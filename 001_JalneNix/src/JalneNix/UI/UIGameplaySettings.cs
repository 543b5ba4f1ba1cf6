/*
 * Settings page that lists the localization packs in a combo box and selects the current one. On a
 * change it switches pack, stores the pack's Guid in PlayerPrefs and refreshes the detail text.
 */
using System.Linq;
using JalneNix.Localization;
using JalneNix.UI.Skeu;
using ORLL;
using ORLL.Unity;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UIGameplaySettings : MonoBehaviour
    {
        [SerializeField] private SkeuMenuItemCombo languageMenuItem;

        [SerializeField] private UnityEngine.UI.Text languageDetailText;

        [Multiline(5)]
        [SerializeField] private string languageDetailFormat;

        private void Start()
        {
            languageMenuItem.SetItems(Localizer.Instance.Packs.Select(p => p.DisplayName).ToArray());
            // The current pack's index is found by reference. If it is not in the list, no index
            // is selected and the detail text stays as it is until the first change.
            for (int i = 0; i < Localizer.Instance.Packs.Count; i++)
            {
                if (Localizer.Instance.Packs[i] == Localizer.Instance.CurrentPack)
                {
                    languageMenuItem.SelectedIndex = i;
                    UpdatePackInfo();
                    break;
                }
            }

            languageMenuItem
                .OnSelectedItemChanged
                .Subscribe(index =>
                {
                    Localizer.Instance.SwitchPack(Localizer.Instance.Packs[index]);
                    Debug.Log("Save to PlayerPrefs: " + Localizer.Instance.CurrentPack.Guid);
                    var p = Localizer.Instance.CurrentPack;
                    PlayerPrefs.SetString(LocalizationManager.LocalizationPackGuidKey, p.Guid);
                    UpdatePackInfo();
                })
                .AddTo(this);
        }

        private void UpdatePackInfo()
        {
            var p = Localizer.Instance.CurrentPack;
            // languageDetailFormat receives {0} display name, {1} Guid, {2} description, {3}
            // author and {4} author description.
            languageDetailText.text =
                string.Format(languageDetailFormat, p.DisplayName, p.Guid, p.Description, p.Author, p.AuthorDescription);
        }
    }
}
