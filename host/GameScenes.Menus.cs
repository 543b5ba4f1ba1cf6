/*
 * Builds the pause menu, its settings pages and the shop in code. Buttons are bound with
 * UnityEventTools persistent listeners, so the bindings are saved with the scene as serialized
 * calls rather than added at run time. Every tab's onSubmit enters a target menu group; the
 * settings tabs also select a page on UISettings by index. Row, entry and category templates are
 * made under holder, outside the live tree. Dialog and Previewer build the confirm dialogs and
 * item previewers that the settings and shop reuse.
 */
using System.Linq;
using JalneNix;
using JalneNix.UI;
using JalneNix.UI.Skeu;
using ORLL.Unity;
using Skeu;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// The pause menu PlayerSystem toggles: its tabs enter the item, system, shinen and
        /// settings pages; returns the item page, which holds the game context.
        /// </summary>
        private static UISystemMenuItemPage BuildPauseMenu(HUDManager hud, Transform holder, PlayerSystem players, MainSystem main)
        {
            var pause = Node("PauseMenu", hud.transform);
            var root = Node("PauseRoot", pause.transform).transform;
            var tabs = Group("Tabs", root);
            // The PauseMenu is stored in PlayerSystem's _PauseMenu field, with the tab group as
            // its default menu group.
            Set(players, "_PauseMenu", Add<PauseMenu>(pause, "_HUDManager", hud, "pauseMenuRoot", root.gameObject,
                "defaultMenuGroup", tabs, "statusPanel", Add<SkeuAnimatableGroup>(Node("Status", root))));

            // Item page: the pouch's rows, the chosen item's commands and its detail view.
            var row = Node("ItemRow", holder);
            Add<UISystemMenuItemPageListItem>(row, "autoFindParentMenuGroupIfNeeded", true, "itemIconImage", Add<Image>(row),
                "itemDisplayNameText", Label("RowName", row.transform), "itemCountText", Label("RowCount", row.transform));
            var command = Node("CommandRow", holder);
            Add<UICommandMenuItem>(command, "autoFindParentMenuGroupIfNeeded", true, "labelText", Label("CommandLabel", command.transform));
            var items = Group("Items", root);
            // The item page gets the row template for its list and a command group that shows on
            // activate with the command row as its prefab.
            var page = Add<UISystemMenuItemPage>(Node("ItemPage", root), "itemsMenuGroup", items, "itemsMenuItemPrefab", row,
                "commandsMenuGroup", Add<UICommandMenuGroup>(Node("Commands", root), "showOnActivate", true, "menuItemPrefab", command));
            // The page's togglePause event calls PlayerSystem.TogglePause.
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(page, "togglePause"), players.TogglePause);
            // The detail view watches the same Items group the page lists into, and runs on
            // Math.UpdateMode.Unscaled.
            Add<UISystemMenuItemPageItemDetailView>(Node("ItemDetail", root), "targetMenuGroup", items, "itemIconImage", Img("DetailIcon", root),
                "itemDisplayNameText", Label("DetailName", root), "itemDescriptionText", Label("DetailDescription", root),
                "updateMode", Seldemex.Utilities.Math.UpdateMode.Unscaled);

            // System page: reload from the save, back to the title, quit.
            var system = Group("System", root);
            // The system page owns its own fade from the Fade helper.
            var systemPage = Add<UISystemMenuSystemPage>(Node("SystemPage", root), "fade", Fade(Node("SystemFade", root)));
            // Each system row's onSubmit calls one method: reload and return to title go to the
            // system page, quit goes to MainSystem.
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(MenuItem("Reload", system), "onSubmit"), systemPage.ButtonReload);
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(MenuItem("ToTitle", system), "onSubmit"), systemPage.ButtonReturnToTitle);
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(MenuItem("Quit", system), "onSubmit"), main.QuitGame);

            // Shinen page: the categories of MainSystem's shinen data.
            var shinen = Node("ShinenItem", holder).transform;
            var category = Node("ShinenCategory", holder).transform;
            var shinens = Group("Shinen", root);
            // The templates nest: the UIShinenItem on ShinenItem is the shinenItemPrefab of the
            // UIShinenCategory, which is in turn the view's shinenCategoryItemPrefab.
            Add<UIShinenView>(Node("ShinenView", root), "categoriesRoot", Ui("Categories", root), "categoryMenu", shinens,
                "shinenCategoryItemPrefab", Add<UIShinenCategory>(category.gameObject, "shinenItemsRoot", Ui("Entries", category),
                    "categoryTitleText", Label("CategoryTitle", category), "shinenItemPrefab", Add<UIShinenItem>(shinen.gameObject,
                        "dateText", Label("Date", shinen), "titleText", Label("Title", shinen), "locationText", Label("Location", shinen))));

            // BuildSettings runs while this array is built, so the settings tree exists before any
            // tab button. The tabs are made in the order Items, System, Shinen, Settings;
            // SettingsTab enters the settings tab group that BuildSettings returns.
            foreach (var (tab, target) in new[] { ("ItemsTab", items), ("SystemTab", system), ("ShinenTab", shinens), ("SettingsTab", BuildSettings(root)) })
                UnityEventTools.AddPersistentListener(Get<UnityEvent>(MenuItem(tab, tabs), "onSubmit"), target.EnterMenuGroup);
            return page;
        }

        /// <summary>
        /// For key 'Apply' the path is 'UI/Settings/Apply' and the default text is 'Apply', so a
        /// missing entry shows the key itself.
        /// </summary>
        private static LocalizedString Text(string key) => new LocalizedString("UI/Settings/" + key, key);

        /// <summary>
        /// The settings page: its tabs show and enter the sound, graphics and gameplay pages, over
        /// the SoundSettings that stores the volumes and hands them to Wwise; returns the tabs.
        /// </summary>
        private static SkeuMenuGroup BuildSettings(Transform parent)
        {
            var t = Node("Settings", parent).transform;
            var tabs = Group("SettingsTabs", t);

            var sound = Group("Sound", t);
            // The three volume items come out in the order Master, BGM, SE, so indexes 0, 1 and 2
            // below match the sliders; each fill image is made under t, not under the Sound group.
            var volumes = new[] { "Master", "BGM", "SE" }.Select(n => Add<SkeuMenuItemVolume>(Node(n, sound.transform),
                "hostMenuGroup", sound, "volumeIndicator", Img(n + "Fill", t))).ToArray();
            var soundSettings = Add<SoundSettings>(Node("SoundSettings", t));
            // Each RTPC is read from a field named with the lower-case name, e.g. 'bgm' reads
            // bgmVolumeRtpc, and gets that name.
            foreach (var n in new[] { "master", "bgm", "se" }) Get<AK.Wwise.RTPC>(soundSettings, n + "VolumeRtpc").Name = n;
            Add<UISoundSettings>(Node("UISound", t), "soundSettings", soundSettings, "masterVolumeSlider", volumes[0],
                "bgmVolumeSlider", volumes[1], "seVolumeSlider", volumes[2]);

            var graphics = Group("Graphics", t, false);
            // Each combo's label is made under t, named after the combo plus 'Label'.
            SkeuMenuItemCombo Combo(string name, SkeuMenuGroup group) =>
                Add<SkeuMenuItemCombo>(Node(name, group.transform), "hostMenuGroup", group, "label", Label(name + "Label", t));
            // 'Keep' serves as both the apply message and the apply label, and 'Discard' as both
            // the cancel title and message.
            Add<UIGraphicsSettings>(Node("UIGraphics", t), "menuGroup", graphics, "fullScreenModeMenuItem", Combo("Mode", graphics),
                "resolutionMenuItem", Combo("Resolution", graphics), "applyMenuItem", MenuItem("Apply", graphics), "dialog", Dialog("Dialog", t),
                "applyDialogTitle", Text("Apply"), "applyDialogMessage", Text("Keep"), "applyDialogApplyLabel", Text("Keep"),
                "applyDialogRevertLabel", Text("Revert"), "cancelDialogTitle", Text("Discard"), "cancelDialogMessage", Text("Discard"),
                "cancelDialogApplyLabel", Text("Leave"), "cancelDialogRevertLabel", Text("Stay"));

            var gameplay = Group("Gameplay", t);
            // The language detail text gets the format '{0} {1}'.
            Add<UIGameplaySettings>(Node("UIGameplay", t), "languageMenuItem", Combo("Language", gameplay),
                "languageDetailText", Label("LanguageDetail", t), "languageDetailFormat", "{0} {1}");

            var pages = new[] { sound, graphics, gameplay };
            // The array order sound, graphics, gameplay fixes the page indexes 0, 1 and 2 used by
            // ShowPage below.
            var settings = Add<UISettings>(Node("UISettings", t), "pages", pages.Cast<SkeuAnimatableElement>().ToArray());
            for (int i = 0; i < pages.Length; i++)
            {
                // The tab's name is the page's object name plus 'Tab'.
                var submit = Get<UnityEvent>(MenuItem(pages[i].name + "Tab", tabs), "onSubmit");
                // Each tab gets two listeners in order: first ShowPage with its index, then the
                // page's EnterMenuGroup. For example, i = 1 makes the graphics tab call
                // ShowPage(1) before it enters Graphics.
                UnityEventTools.AddIntPersistentListener(submit, settings.ShowPage, i);
                UnityEventTools.AddPersistentListener(submit, pages[i].EnterMenuGroup);
            }
            // The tab group is returned so that the pause menu's SettingsTab can enter it.
            return tabs;
        }

        /// <summary>
        /// The shop subsystem (its list, previewer and confirm dialog; cancel closes it) and the
        /// obsolete shop panel of the HUD on the legacy menus.
        /// </summary>
        private static UIShop BuildShop(HUDManager hud, Transform holder)
        {
            var ui = hud.transform;
            var shopNode = Node("Shop", ui).transform;
            var shopRow = Node("ShopRow", holder);
            Add<UIShopDataEntryListViewItem>(shopRow, "autoFindParentMenuGroupIfNeeded", true, "itemIconImage", Add<Image>(shopRow),
                "itemDisplayNameText", Label("ShopName", shopRow.transform), "itemPriceText", Label("Price", shopRow.transform), "unpurchasableColor", Color.red);
            var list = Ui("ShopList", shopNode);
            // returnByCancel is false here; the list's OnCancel is bound below to close the shop
            // instead.
            var listView = Add<UIShopDataEntryListView>(list.gameObject, "showOnActivate", true, "returnByCancel", false,
                "listViewItemPrefab", shopRow, "itemRoot", list);
            // The shop gets its own previewer and confirm dialog, both made under the Shop node.
            var shop = Add<UIShop>(shopNode.gameObject, "listView", listView, "titleText", Label("ShopTitle", shopNode),
                "itemPreviewer", Previewer("Preview", shopNode), "confirmDialog", Dialog("Confirm", shopNode));
            UnityEventTools.AddPersistentListener(listView.OnCancel, shop.CloseShop);

            // The row's Button (with the EventTrigger DynamicMenuItem requires) selects it on submit.
            var legacyRow = Node("LegacyRow", holder);
            legacyRow.AddComponent<EventTrigger>();
            var click = legacyRow.AddComponent<Button>().onClick;
            // The legacy row template holds a name, an icon and a sub label, the last one named
            // LegacyPrice.
            var legacyItem = Add<RegularItemListViewItem>(legacyRow, "itemNameLabel", Label("LegacyName", legacyRow.transform),
                "itemIconImage", Img("LegacyIcon", legacyRow.transform), "itemSubLabel", Label("LegacyPrice", legacyRow.transform));
            UnityEventTools.AddPersistentListener(click, legacyItem.SelectItem);
            var legacy = Node("LegacyShop", ui).transform;
            var panel = Node("LegacyPanel", legacy).transform;
            var rows = Ui("LegacyRows", panel);
            // The legacy view shows 5 rows per page at a height of 40, scrolling the rows under
            // LegacyMask with up and down markers. The field name elementTemplete is used as it
            // stands.
            var view = Add<RegularItemListView>(panel.gameObject, "elementTemplete", legacyRow, "elementRoot", rows, "itemsPerPage", 5,
                "itemHeight", 40, "menuGroup", Add<RegularItemListViewMenuGroup>(rows.gameObject, "AutoSelectDefaultNode", true),
                "scrollTarget", rows, "scrollMask", Ui("LegacyMask", panel), "upMarker", Img("Up", panel), "downMarker", Img("Down", panel));
            // The legacy Shop becomes the HUD's shopPanel with the panel as its target;
            // GeneralItemList pairs the view with a second previewer.
            Set(hud, "shopPanel", Add<Shop>(legacy.gameObject, "target", panel.gameObject,
                "itemList", Add<GeneralItemList>(panel.gameObject, "view", view, "previewer", Previewer("LegacyPreview", legacy))));
            // Only the new UIShop is returned; the legacy panel is reached through the HUD.
            return shop;
        }

        /// <summary>
        /// A confirm dialog over its own two-button group.
        /// </summary>
        private static UIConfirmDialog Dialog(string name, Transform parent)
        {
            // Every part is named from the given name. For example, 'Confirm' gives ConfirmGroup,
            // ConfirmTitle and ConfirmMessage, with Ok and Cancel items inside ConfirmGroup.
            var group = Group(name + "Group", parent);
            return Add<UIConfirmDialog>(Node(name, parent), "targetMenuGroup", group, "titleText", Label(name + "Title", parent),
                "messageText", Label(name + "Message", parent), "okText", Label(name + "Ok", parent),
                "cancelText", Label(name + "Cancel", parent), "okButton", MenuItem("Ok", group), "cancelButton", MenuItem("Cancel", group));
        }

        /// <summary>
        /// The parts are siblings under parent, named by suffix. For example, 'Preview' gives
        /// PreviewIcon, PreviewName and PreviewText.
        /// </summary>
        private static ItemPreviewer Previewer(string name, Transform parent) => Add<ItemPreviewer>(Node(name, parent),
            "iconImage", Img(name + "Icon", parent), "displayNameText", Label(name + "Name", parent), "descriptionText", Label(name + "Text", parent));
    }
}
