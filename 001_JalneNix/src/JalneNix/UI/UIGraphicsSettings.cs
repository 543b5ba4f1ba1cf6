/*
 * Graphics settings page that edits a pending setting made of a full-screen mode and a resolution.
 * Picking a mode rebuilds the resolution combo from ScreenManager's lists, and picking a
 * resolution updates the pending set. Apply pushes the pending set to the screen, then a dialog
 * either keeps it in GraphicsSettings or restores the previous one. Cancelling with unsaved
 * changes asks before leaving.
 */
using UnityEngine;
using UniRx;
using Skeu;
using ORLL;
using ORLL.Unity;
using System.Collections.Generic;
using System.Linq;
using JalneNix.UI.Skeu;

namespace JalneNix.UI
{
    public class UIGraphicsSettings : MonoBehaviour
    {
        [SerializeField] private string fullScreenModeLocalizationFormat = "UI/Settings/Graphics_FullScreenMode_{0}";
        [SerializeField] private SkeuMenuGroup menuGroup;
        [SerializeField] private SkeuMenuItemCombo fullScreenModeMenuItem;
        [SerializeField] private SkeuMenuItemCombo resolutionMenuItem;
        [SerializeField] private SkeuMenuItem applyMenuItem;
        [SerializeField] private UIConfirmDialog dialog;
        [SerializeField] private LocalizedString applyDialogTitle;
        [SerializeField] private LocalizedString applyDialogMessage;
        [SerializeField] private LocalizedString applyDialogApplyLabel;
        [SerializeField] private LocalizedString applyDialogRevertLabel;
        [SerializeField] private LocalizedString cancelDialogTitle;
        [SerializeField] private LocalizedString cancelDialogMessage;
        [SerializeField] private LocalizedString cancelDialogApplyLabel;
        [SerializeField] private LocalizedString cancelDialogRevertLabel;

        /// <summary>
        /// Pending setting; on cancel it is compared with GraphicsSettings.Get() to decide whether
        /// to ask.
        /// </summary>
        private DisplaySettingsSet currentSet;

        /// <summary>
        /// Resolution choices for the current mode, in the same order as the combo items, so a
        /// combo index maps to an element here. This is a lazy query that re-reads ScreenManager on
        /// each enumeration.
        /// </summary>
        private IEnumerable<DisplaySettingsSet> currentSets;

        private FullScreenMode? currentFullScreenMode;

        private FullScreenMode CurrentFullScreenMode
        {
            // Reading before any mode is set throws; Start sets it first through CurrentSet.
            get => currentFullScreenMode ?? throw new System.InvalidOperationException();
            set
            {
                if (currentFullScreenMode != value)
                {
                    currentFullScreenMode = value;
                    var mode = value;

                    // Exclusive full screen uses the full-screen resolution list, and every other
                    // mode uses the windowed list with that mode.
                    if (mode == FullScreenMode.ExclusiveFullScreen)
                    {
                        currentSets = ScreenManager
                            .FullscreenResolutions
                            .Select(r => new DisplaySettingsSet(FullScreenMode.ExclusiveFullScreen, r.x, r.y));
                    }
                    else
                    {
                        currentSets = ScreenManager
                            .WindowedResolutions
                            .Select(r => new DisplaySettingsSet(mode, r.x, r.y));
                    }

                    // Items read like 1920x1080 and are rebuilt only when the mode actually
                    // changes.
                    resolutionMenuItem.SetItems(currentSets.Select(s => $"{s.Width}x{s.Height}"));
                }
            }
        }

        /// <summary>
        /// Set while a resolution pick is being handled, so a change event raised by CurrentSet
        /// reselecting the index is ignored instead of recursing.
        /// </summary>
        private bool modifyingSelf;

        private DisplaySettingsSet CurrentSet
        {
            get => currentSet;
            set
            {
                // The mode goes first so that currentSets matches it before the search. If no
                // entry equals value, the combo selection is left unchanged.
                CurrentFullScreenMode = value.FullScreenMode;
                var index = 0;
                foreach (var s in currentSets)
                {
                    if (s.Equals(value))
                    {
                        resolutionMenuItem.SelectedIndex = index;
                        break;
                    }

                    index++;
                }

                currentSet = value;
            }
        }

        private void Start()
        {
            CurrentSet = GraphicsSettings.Get();

            Localizer
                .Instance
                .OnCurrentLocalizationPackChanged
                .Subscribe(pack =>
                {
                    UpdateFullScreenModeCombo();
                })
                .AddTo(this);

            UpdateFullScreenModeCombo();

            // The index is cast straight to FullScreenMode, which holds because Enum.GetNames,
            // used for the items, lists names in value order. This only rebuilds the resolution
            // list; currentSet changes when a resolution is picked.
            fullScreenModeMenuItem.OnSelectedItemChanged.Subscribe(index =>
            {
                CurrentFullScreenMode = (FullScreenMode)index;
            }).AddTo(this);

            resolutionMenuItem.OnSelectedItemChanged.Subscribe(index =>
            {
                if (modifyingSelf) return;
                modifyingSelf = true;
                var set = currentSets.ElementAt(index);
                CurrentSet = set;
                modifyingSelf = false;
            });

            applyMenuItem.OnSubmitObservable
                .Subscribe(_ =>
                {
                    // The saved setting is captured before the screen changes so that the revert
                    // action can restore it. Only the keep action writes currentSet to
                    // GraphicsSettings.
                    var old = GraphicsSettings.Get();
                    ScreenManager.Set(currentSet);
                    dialog.Open(
                        applyDialogTitle.GetTextOneTime(),
                        applyDialogMessage.GetTextOneTime(),
                        applyDialogApplyLabel.GetTextOneTime(),
                        applyDialogRevertLabel.GetTextOneTime(),
                        () =>
                        {
                            GraphicsSettings.Set(currentSet);
                        },
                        () =>
                        {
                            ScreenManager.Set(old);
                        });
                })
                .AddTo(this);

            menuGroup.OnCancel.AddListener(() =>
            {
                // Leaves at once when nothing differs from the saved setting. Otherwise the first
                // dialog action leaves without saving and the second one stays on the page.
                if (currentSet.Equals(GraphicsSettings.Get()))
                {
                    menuGroup.ReturnToParent();
                }
                else
                {
                    dialog.Open(
                        cancelDialogTitle.GetTextOneTime(),
                        cancelDialogMessage.GetTextOneTime(),
                        cancelDialogApplyLabel.GetTextOneTime(),
                        cancelDialogRevertLabel.GetTextOneTime(),
                        () =>
                        {
                            menuGroup.ReturnToParent();
                        },
                        () =>
                        {
                        });
                }
            });
        }

        private void UpdateFullScreenModeCombo()
        {
            var items = System.Enum.GetNames(typeof(UnityEngine.FullScreenMode))
                .Select(n =>
                {
                    // Each enum name fills the key format, for example
                    // UI/Settings/Graphics_FullScreenMode_Windowed, and the name itself is passed
                    // to GetTextOneTime.
                    var key = string.Format(fullScreenModeLocalizationFormat, n);
                    return new LocalizedString(key, "GUI").GetTextOneTime(n);
                });

            fullScreenModeMenuItem.SetItems(items, false);

            // The items can be rebuilt before any mode is known, so the selection is restored only
            // once a mode exists.
            if (currentFullScreenMode.HasValue)
            {
                fullScreenModeMenuItem.SelectedIndex = (int)currentFullScreenMode;
            }
        }
    }
}
