/*
 * Drives a title and save-slot selection screen. Pressing Act1 after interaction is enabled swaps
 * the title panel for the load panel and hands input to the load menu. Previews set a slot number
 * and show its text, and selecting a slot opens a command panel whose delete and load commands act
 * on the remembered index. Preview data is kept in PreviewSU, keyed by slot number. Localized
 * strings are initialized in Start and disposed in OnDestroy.
 */
using JalneNix.MainSystems.Save;
using JalneNix.Settings;
using ORLL.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using JalneNix.UI.UIOperation;

namespace JalneNix.UI
{
    [Obsolete("TitleのMukuro移行に伴い廃止")]
    public class UISaveUnitSelect : MonoBehaviour
    {
        /// <summary>
        /// Preview cache keyed by slot number from 1 to SaveUnitCount; a slot with no entry is
        /// shown as a new game.
        /// </summary>
        private Dictionary<int, SaveUnit> PreviewSU = new Dictionary<int, SaveUnit>();

        [SerializeField]
        private Text VersionText = null;

        [SerializeField]
        private GameObject TitlePanel = null;

        [SerializeField]
        private GameObject LoadPanel = null;

        [SerializeField]
        private MenuGroup LoadMenu = null;

        [SerializeField]
        private int SaveUnitCount = 3;

        [SerializeField]
        private Text SUPreviewName = null;

        [SerializeField]
        private Text SUPreviewTime = null;

        [SerializeField]
        private Text SUPreviewSavePoint = null;

        [SerializeField]
        private Text SUPreviewPlayerInfo = null;

        [SerializeField]
        private GameObject SaveUnitCommandPanel = null;

        [SerializeField]
        private MenuGroup SaveUnitCommandGroup = null;

        [SerializeField]
        private GameObject LicensePanel = null;

        [SerializeField]
        private SoundSettingsManager SoundSettingsManager = null;

        [SerializeField]
        private LocalizedString SaveUnitName = null;

        [SerializeField]
        private LocalizedString SaveUnitTime = null;

        [SerializeField]
        private LocalizedString SaveUnitSavePoint = null;

        [SerializeField]
        private LocalizedString SaveUnitPlayerInfo = null;

        [SerializeField]
        private LocalizedString NewGame = null;

        /// <summary>
        /// Set by the first load request and not cleared in this class, so later load requests
        /// return immediately.
        /// </summary>
        private bool isInitializing = false;
        private bool isInSelectingSaveUnit = false;
        private int currentSlotNumber = 0;
        private bool InteractionEnabled = false;
        private int selectedSaveUnitIndex = 0;

        private void Start()
        {
            VersionText.text = "JalneNix version: \"" + Application.version + "\"";

            LoadAllSaveUnitForPreview();

            SoundSettingsManager.ApplySettingsToVolume();

            // The callback given to Initialize redraws the preview; only the slot-name string
            // triggers a redraw, and the other strings only need initializing.
            SaveUnitName.Initialize(s =>
            {
                UpdatePreviewUnit();
            });
            SaveUnitTime.Initialize(s =>
            {
            });
            SaveUnitSavePoint.Initialize(s =>
            {
            });
            SaveUnitPlayerInfo.Initialize(s =>
            {
            });
            NewGame.Initialize(s =>
            {
            });

        }

        private void LoadAllSaveUnitForPreview()
        {
            PreviewSU.Clear();
            // Slots are numbered from 1, so with SaveUnitCount 3 the slots tried are 1, 2 and 3.
            for (int i = 1; i <= SaveUnitCount; i++)
            {
                try
                {
                    throw new NotSupportedException();
                }
                catch (NoSuchSaveUnitException)
                {
                    // A missing save unit is logged and leaves no entry, which UpdatePreviewUnit
                    // treats as an empty slot.
                    Debug.Log($"SaveUnit{i} was not found.");
                }
            }
        }

        private void Update()
        {
            // GetButtonDown is true only on the frame of the press, and isInSelectingSaveUnit
            // keeps a later press from reopening the load panel while it is already open.
            if (InteractionEnabled && !isInSelectingSaveUnit && CrossPlatformInputManager.GetButtonDown("Act1"))
            {
                isInSelectingSaveUnit = true;
                TitlePanel.SetActive(false);
                LoadPanel.SetActive(true);
                LicensePanel.SetActive(false);
                UIOperationManager.Instance.SetActiveMenuGroup(LoadMenu);
            }
        }

        public void BackToTitlePanel()
        {
            Debug.Log("Back");
            TitlePanel.SetActive(true);
            LoadPanel.SetActive(false);

            // The flag is cleared one frame later, so an Act1 press in the frame that closed the
            // load panel is not read by Update as a request to open it again.
            Observable.NextFrame()
                .Subscribe(
                _ =>
                {
                    isInSelectingSaveUnit = false;
                });
        }

        public void EnableInteraction()
        {
            InteractionEnabled = true;
        }

        private void LoadSaveUnit(int slotNumber)
        {
            if (isInitializing) return;
            isInitializing = true;

            throw new NotSupportedException();
        }

        public void PreviewSaveUnit(int slotNumber)
        {
            ShowPreviewUnit(slotNumber);
        }

        private void UpdatePreviewUnit()
        {
            int n = currentSlotNumber;
            // A missing key and a null value both fall back to the empty-slot text.
            if (PreviewSU.ContainsKey(n) && PreviewSU[n] != null)
            {
                var su = PreviewSU[n];
                var info = su.GameContext.s_PlayerInfo;
                throw new NotSupportedException();
            }
            else
            {
                // The slot-name format receives the slot number; a format such as "Slot {0}" with
                // slot 2 reads "Slot 2". The time line shows the new-game text, and the other two
                // lines are cleared.
                SUPreviewName.text = string.Format(SaveUnitName.Text, n);
                SUPreviewTime.text = NewGame.Text;
                SUPreviewSavePoint.text = "";
                SUPreviewPlayerInfo.text = "";
            }
        }

        private void ShowPreviewUnit(int slotNumber)
        {
            currentSlotNumber = slotNumber;

            UpdatePreviewUnit();
        }

        /// <summary>
        /// Remembers the chosen index for DeleteSelectedSaveUnit and LoadSelectedSaveUnit, then
        /// enters the command group within the active menu tree rather than replacing it.
        /// </summary>
        public void SelectSaveUnit(int index)
        {
            selectedSaveUnitIndex = index;
            SaveUnitCommandPanel.SetActive(true);
            UIOperationManager.Instance.ActiveMenuTreeEnterMenuGroup(SaveUnitCommandGroup);
        }

        public void DeleteSelectedSaveUnit()
        {
            throw new NotSupportedException();
        }

        public void LoadSelectedSaveUnit()
        {
            LoadSaveUnit(selectedSaveUnitIndex);
        }

        private IEnumerator InternalLoadSaveUnit(int slotNumber)
        {
            yield break;
        }

        /// <summary>
        /// Opens an external page in the system browser.
        /// </summary>
        public void OpenTwitter()
        {
            Application.OpenURL("https://twitter.com/game_author");
        }

        /// <summary>
        /// Releases the five localized strings set up in Start.
        /// </summary>
        private void OnDestroy()
        {
            SaveUnitName.Dispose();
            SaveUnitTime.Dispose();
            SaveUnitSavePoint.Dispose();
            SaveUnitPlayerInfo.Dispose();
            NewGame.Dispose();
        }

    }
}
