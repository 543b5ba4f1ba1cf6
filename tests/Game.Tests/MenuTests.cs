/*
 * Drives a new game through its item, shop, pause-menu, settings and HUD screens. Each test
 * presses keys on StandInKeyboard and steps the engine frame by frame, then checks the resulting
 * text, alpha, PlayerPrefs and subsystem state. The constructor builds a fresh engine and save
 * state for every test. Dispose undoes what a test may leave behind: the localization folder
 * swapped in by UseTwoPacks, the running game, and the screen mode changed by the display tests.
 * Most helpers read from the live scene or SubsystemManager, so they only give answers after
 * NewGame or OpenShop has run.
 */
using System;
using System.IO;
using System.Linq;
using JalneNix;
using JalneNix.Entities;
using JalneNix.ItemSystem;
using JalneNix.Localization;
using JalneNix.MainSystems.Save;
using JalneNix.UI;
using JalneNix.UI.Skeu;
using ORLL;
using ORLL.Unity;
using Skeu;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// J31-J35: items, shop, pause menu, settings and HUD. The game starts as a new game from the
    /// title with the menus the host's MainSystem prefab holds, driven by the stand-in keyboard.
    /// </summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Written as the Guid of the two pack.json files in UseTwoPacks. Tests compare them with
        /// the Localizer's current pack and with the GUID saved in PlayerPrefs.
        /// </summary>
        private const string GuidA = "aaaaaaaa-0000-4000-8000-000000000001";
        private const string GuidB = "bbbbbbbb-0000-4000-8000-000000000002";

        /// <summary>
        /// Data folder returned by FreshEngine. UseTwoPacks builds its StreamingAssets under it,
        /// and Dispose hands it back to Engine.SetPaths.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// Stays null unless UseTwoPacks ran, so Dispose only restores paths and the language pack
        /// for tests that swapped them.
        /// </summary>
        private string restoreStreaming;

        public MenuTests()
        {
            // Every test starts from a fresh engine. The save slots are then reread from that
            // folder, and the reserved load slot is cleared so the next start is a new game rather
            // than a load.
            folder = TestUtil.FreshEngine();
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            SaveUnitLoading.ReserveSaveSlotToLoad(null);
            Register();
        }

        public void Dispose()
        {
            // Restore the original streaming path before EndGame, so later tests reload the game's
            // own localization folder and not the two-pack folder under the test's data folder.
            if (restoreStreaming != null)
            {
                Engine.SetPaths(folder, restoreStreaming);
                Localizer.Initialize(Path.Combine(restoreStreaming, "Localization"), JapanesePack, JapanesePack);
            }
            EndGame();
            // Settings tests change the resolution, and the restart test sets 640x360 windowed.
            // This puts back the 1920x1080 full-screen window that the graphics assertions expect
            // to start from.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        }

        #region Helpers

        private static T Sys<T>() where T : ISubsystem => SubsystemManager.GetSystem<T>();

        private static string TextOf(string name) => Find<Text>(name).text;

        private static float Alpha(string name) => Find<Image>(name).color.a;

        /// <summary>
        /// Null when no menu group is active. Tests use this to check that a menu closed
        /// completely.
        /// </summary>
        private static string Active => SkeuManager.Instance.ActiveMenuGroup?.name;

        private static bool Frozen => Sys<TimeManager>().IsGameSequenceFreezed;

        private static ItemSystem Items => Sys<ItemSystem>();

        private static PlayerInfo Player => Saves.GameContext.s_PlayerInfo;

        /// <summary>
        /// First group whose template name matches, or null when none does. Tests rely on the null
        /// to show that a group was removed after its last unit was used, thrown or never bought.
        /// </summary>
        private static ItemGroup Group(string itemName) => Items.Items.FirstOrDefault(g => g.ItemTemplete.Name == itemName);

        /// <summary>
        /// Child of the player's Yokaze object. The lantern's custom command switches it, so its
        /// activeSelf shows whether the command ran.
        /// </summary>
        private static GameObject LanternLight => Players.Yokaze.transform.Find("ItemLanternLight").gameObject;

        /// <summary>
        /// The default of 30 frames gives a menu transition time to finish before the next
        /// assertion or key press.
        /// </summary>
        private static void Press(KeyCode key, int frames = 30)
        {
            StandInKeyboard.Press(key);
            Engine.Step(frames);
        }

        #endregion

        #region J31 Items

        [Fact]
        public void J31_PickUpNoticeGroupsCommandsAndScrewCounter()
        {
            NewGame();
            // Counts OnGet invocations. The check below expects exactly one per pickup, even
            // though two units are picked up.
            var got = 0;
            var tea = new GameObject("Tea").AddComponent<FieldItem>();
            tea.SetItem("GreenTea", 2);
            Get<UnityEvent>(tea, "OnGet").AddListener(() => got++);
            // One step before Act so the field item has started before it is acted on.
            Engine.Step();
            tea.Act();
            Engine.Step(2);
            // Unity's bool conversion on a destroyed object gives false, so this checks that
            // picking up the item destroyed it.
            Assert.False(tea);
            // One OnGet call, and the two teas of SetItem land in a single group of count 2.
            Assert.Equal((1, 2), (got, Group("GreenTea").Count));
            Assert.Equal("緑茶 x2", Find<ItemGetElement>("ItemGetElement(Clone)").GetComponentInChildren<Text>().text);

            // A null result means the add succeeded without a refusal message.
            Assert.Null(Items.AddItem("Screw", 42));
            Items.AddItem("Lantern");
            Engine.Step();
            // Groups are listed in the order they were first added.
            Assert.Equal(new[] { "GreenTea", "Screw", "Lantern" }, Items.Items.Select(g => g.ItemTemplete.Name));
            // The screw counter shows the count padded to six digits: 42 becomes "000042".
            Assert.Equal("000042", TextOf("ScrewsText"));

            // Throwing 2 of the 42 screws leaves 40 in the same group.
            Group("Screw").Throw(2);
            Assert.Equal(40, Group("Screw").Count);
            var lantern = Group("Lantern");
            // The lantern's custom command reports Unpause, which tells the menu to close after it
            // runs.
            Assert.Equal(CustomCommandAfterInvokeActionType.Unpause, lantern.CustomCommand("つかう"));
            Assert.Equal("しまう", lantern.ItemTemplete.GetCommands().CustomCommands.Single().CommandName);
            NoErrors();
        }

        [Fact]
        public void PouchGroupsEqualItemsUpToTheirCap()
        {
            NewGame();
            Assert.Null(Items.AddItem("GreenTea", 2, false));
            Items.AddItem(Items.CreateItem("GreenTea"), 1, false);
            // Green tea caps at 3. The 2 + 1 units already held fill the group, so a fourth add
            // returns a message instead of null.
            Assert.Equal("You can't have it any more", Items.AddItem("GreenTea").Message);
            // Single both checks that the capped adds did not open a second group and returns that
            // one group for the count check.
            Assert.Equal(3, Assert.Single(Items.Items).Count);

            // Units added before the cap stay; no notice is sent.
            Assert.NotNull(Items.AddItem("Lantern", 2));
            // Adding 2 lanterns keeps the first unit and refuses the second. The result is
            // non-null, but the kept unit still counts.
            Assert.Equal(1, Group("Lantern").Count);
            Assert.Empty(Object.FindObjectsOfType<ItemGetElement>());
            // An item name with no template throws rather than returning a message.
            Assert.Throws<ArgumentException>(() => Items.AddItem("Nothing"));

            // A full pouch leaves the field item where it is.
            var lantern = new GameObject("FieldLantern").AddComponent<FieldItem>();
            lantern.SetItem("Lantern", 1);
            lantern.Act();
            Engine.Step();
            // The pouch already holds a lantern at its cap, so the pickup is refused and the
            // object is still alive.
            Assert.True(lantern);
        }

        #endregion

        #region J32 Shop

        /// <summary>
        /// A FieldShop with tea at 10 and a lantern at 50, acted on holding the given screws.
        /// </summary>
        private static UIShop OpenShop(int screws)
        {
            // Screws are added straight to the pouch before the shop opens. The row colours and
            // confirm checks are computed against this count.
            NewGame();
            Items.AddItem("Screw", screws, false);
            var field = new GameObject("ShopKeeper").AddComponent<JalneNix.EventSystem.FieldShop>();
            // The tea at 10 is affordable with 30 screws, and the lantern at 50 is not. The tests
            // below depend on this gap.
            Set(field, "shopData", new ShopData(new LocalizedString("Shop/Title", "Tea shop"), new[]
            {
                new ShopDataEntry { ItemDictionaryName = "GreenTea", Price = 10, Capacity = 5 },
                new ShopDataEntry { ItemDictionaryName = "Lantern", Price = 50, Capacity = 1 }
            }));
            field.Act();
            // Waits 30 frames for the shop to open and become the active menu before the caller
            // inspects it.
            Engine.Step(30);
            return Sys<UIShop>();
        }

        [Fact]
        public void J32_ShopBuysWithScrewsAfterConfirmAndCancelCloses()
        {
            var shop = OpenShop(30);
            var rows = Object.FindObjectsOfType<UIShopDataEntryListViewItem>();
            // The shop freezes the game sequence while it runs.
            Assert.True(shop.IsRunning && Frozen);
            Assert.Equal("Tea shop", TextOf("ShopTitle"));
            Assert.Equal(new[] { "緑茶", "ランタン" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
            // The lantern's price is drawn red because 50 is more than the 30 screws held.
            Assert.Equal(Color.red, rows[1].transform.Find("Price").GetComponent<Text>().color);
            // The preview follows the highlighted row, which starts on the first entry.
            Assert.Equal("緑茶", TextOf("PreviewName"));

            Press(KeyCode.Return);
            Assert.Equal("ConfirmGroup", Active);
            Assert.Equal("「緑茶」を ￥10 で購入しますか？", TextOf("ConfirmMessage"));
            Press(KeyCode.Return);
            // Confirming spends the price, 30 − 10 = 20. The counter redraws to "000020" and focus
            // returns to the list.
            Assert.Equal((20, 1, "000020", "ShopList"), (Group("Screw").Count, Group("GreenTea").Count, TextOf("ScrewsText"), Active));

            Press(KeyCode.X);
            Assert.False(shop.IsRunning || Frozen);
            Assert.Null(Active);
            // Closing the shop unfreezes the game and releases the lock that blocked player
            // control.
            Assert.False(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            NoErrors();
        }

        [Fact]
        public void ShopRefusesAPurchaseWhenScrewsRunShort()
        {
            // Too few screws for the lantern: no dialog is offered.
            var shop = OpenShop(30);
            // Choosing the 50-screw lantern with 30 screws only logs a message. No confirm dialog
            // opens and the list stays active.
            Choose(1);
            Assert.Equal("ShopList", Active);
            Assert.Contains(Engine.LogMessages, m => m.Message == "ネジがたりません。");

            // Screws spent while the dialog is open: the confirm checks again and buys nothing.
            Choose(0);
            // Throwing 25 screws while the confirm dialog is open leaves 5, which is fewer than
            // the tea's price of 10.
            Group("Screw").Throw(25);
            Press(KeyCode.Return);
            // The confirm step checks the count again, so nothing is spent and no tea is added.
            Assert.Equal(5, Group("Screw").Count);
            Assert.Null(Group("GreenTea"));
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Error && m.Message == "ネジがたりません。");

            // With 0 screws left, the refusal uses a different message from the one for too few.
            Group("Screw").Throw(5);
            Press(KeyCode.Return);
            Assert.Contains(Engine.LogMessages, m => m.Message == "ネジがありません。");
            // Starting a shop while one is already running throws.
            Assert.Throws<InvalidOperationException>(() => shop.StartShop(new ShopData(), null));
        }

        [Fact]
        public void ObsoleteShopListsEntriesWithPricesAndClosesOnSelection()
        {
            NewGame();
            var shop = MainSystem.Instance.HUDManagerInstance.ShopPanel;
            var closed = false;
            // The null entry in the middle is skipped, so only two rows are built. The completion
            // callback sets closed when the list finishes.
            shop.Show(new[] { new ShopEntry { ItemDictionaryName = "GreenTea", Price = 10 }, null, new ShopEntry { ItemDictionaryName = "Lantern", Price = 50 } })
                .Subscribe(_ => { }, () => closed = true);
            Engine.Step(5);

            var rows = Object.FindObjectsOfType<RegularItemListViewItem>();
            Assert.Equal(new[] { "緑茶", "ランタン" }, rows.Select(r => r.transform.Find("LegacyName").GetComponent<Text>().text));
            Assert.Equal(new[] { "10", "50" }, rows.Select(r => r.transform.Find("LegacyPrice").GetComponent<Text>().text));
            Assert.Equal("緑茶", TextOf("LegacyPreviewName"));
            // A second Show call on this panel throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => shop.Show(new ShopEntry[0]));

            // Down moves to the lantern's row; Return clicks its button, which selects it and closes the list.
            Press(KeyCode.DownArrow);
            Assert.Equal("ランタン", TextOf("LegacyPreviewName"));
            Press(KeyCode.Return);
            Assert.Empty(Thrown);
            // The selection is read from the panel's itemList field to confirm that Return picked
            // the lantern's row.
            Assert.Equal("Lantern", Get<GeneralItemList>(shop, "itemList").Selected.Item.Name);
            Assert.True(closed);
            Assert.False(shop.InOperation || Find<Transform>("LegacyShop").Find("LegacyPanel").gameObject.activeSelf);
            // Running the ShowShop event command throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new JalneNix.EventSystem.Commands.ShowShop().Execute(null));
        }

        #endregion

        #region J33 Pause menu

        /// <summary>
        /// Only items active in the hierarchy count, so command slots hidden for the current item
        /// are left out.
        /// </summary>
        private static string[] Commands() => Object.FindObjectsOfType<UICommandMenuItem>()
            .Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetComponentInChildren<Text>().text).ToArray();

        /// <summary>
        /// Escape opens the pause tabs, and Return enters the first tab, the item page. Each step
        /// asserts the active group so that a failed transition stops the test here.
        /// </summary>
        private static void OpenItemPage()
        {
            Press(KeyCode.Escape);
            Assert.Equal("Tabs", Active);
            Press(KeyCode.Return);
            Assert.Equal("Items", Active);
        }

        [Fact]
        public void J33_PauseMenuItemCommandsSystemAndShinenPages()
        {
            NewGame();
            Items.AddItem("GreenTea", 2, false);
            Items.AddItem("Lantern", 1, false);
            // HP 1 leaves room to see the tea's +2 heal.
            Player.PlayerHP = 1;

            OpenItemPage();
            // While paused, the game sequence is frozen and the BGM suppression lock is held.
            Assert.True(Frozen && Sys<BGMSystem>().SuppressionEffect.IsLocked);
            Assert.Equal(new[] { "緑茶", "ランタン" }, Object.FindObjectsOfType<UISystemMenuItemPageListItem>()
                .Select(r => r.transform.Find("RowName").GetComponent<Text>().text));
            Assert.Equal(("緑茶", "温かい緑茶。HPが2回復する。"), (TextOf("DetailName"), TextOf("DetailDescription")));
            Press(KeyCode.Return);
            Assert.Equal("Commands", Active);
            Assert.Equal(new[] { "使う", "すてる", "もどる" }, Commands());
            Press(KeyCode.Return);
            // Using one tea heals 2: HP 1 + 2 = 3. The row count drops from 2 to 1 and focus
            // returns to the item list.
            Assert.Equal(3, Player.PlayerHP);
            Assert.Equal("1", TextOf("RowCount"));
            Assert.Equal("Items", Active);

            // X back to the tabs; the shinen page lists the memories.
            Press(KeyCode.X);
            // Index 2 on the tabs is the shinen page.
            Choose(2);
            Assert.Equal("Shinen", Active);
            Assert.Equal(new[] { "記憶", "はじまりの記憶", "遺跡" }, new[] { "CategoryTitle", "Title", "Location" }.Select(TextOf));

            // Escape closes the whole menu and unpauses.
            Press(KeyCode.Escape);
            Assert.Null(Active);
            // Closing the menu releases both the freeze and the BGM suppression lock.
            Assert.False(Frozen || Sys<BGMSystem>().SuppressionEffect.IsLocked);
            NoErrors();

            // Clearing the page's context leaves it as it is.
            Object.FindObjectOfType<UISystemMenuItemPage>(true).CurrentContext = null;

            // System page: back to the title.
            Press(KeyCode.Escape);
            // Index 1 on the tabs opens the system page, and index 1 there is the item that
            // returns to the title.
            Choose(1);
            Choose(1);
            // Sixty frames give the scene change time to finish. After it, the title scene is
            // active and MainSystem has been destroyed.
            Engine.Step(60);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Assert.False(MainSystem.Instance);
        }

        [Fact]
        public void UseThrowAndCustomCommandOnTheLastItemOfAGroup()
        {
            NewGame();
            // Three single adds make two tea units in one group and one lantern.
            foreach (var name in new[] { "GreenTea", "GreenTea", "Lantern" }) Items.AddItem(name, 1, false);
            Player.PlayerHP = 1;
            OpenItemPage();

            // Using the last tea heals and removes the group and its row.
            for (int i = 0; i < 4; i++) Press(KeyCode.Return);
            Assert.Equal(5, Player.PlayerHP);
            Assert.Null(Group("GreenTea"));
            Assert.Single(Object.FindObjectsOfType<UISystemMenuItemPageListItem>());

            // The lantern's command runs only when chosen, unpauses and leaves the lantern.
            Press(KeyCode.Return);
            Assert.Equal(new[] { "つかう", "もどる" }, Commands());
            // Choosing "もどる", the second command, runs nothing. The light stays off and focus
            // returns to the items.
            Choose(1);
            Assert.False(LanternLight.activeSelf);
            Assert.Equal("Items", Active);
            // Choosing the row, then its first command, runs the lantern's command. It switches
            // the light on and closes the menu, and the lantern itself stays in the pouch.
            Choose(0);
            Choose(0);
            Assert.True(LanternLight.activeSelf);
            Assert.Null(Active);
            Assert.False(Frozen);
            Assert.Equal(1, Group("Lantern").Count);

            // Throwing the last tea removes it unused.
            Items.AddItem("GreenTea", 1, false);
            OpenItemPage();
            // The second command throws the item away. The last tea is removed and HP stays at 5.
            Choose(1);
            Choose(1);
            Assert.Null(Group("GreenTea"));
            Assert.Equal(5, Player.PlayerHP);
            NoErrors();
        }

        #endregion

        #region J34 Settings

        /// <summary>
        /// Two language packs in this test's streaming assets, loaded as LocalizationManager loads
        /// them; Dispose puts the game's folder and pack back.
        /// </summary>
        private void UseTwoPacks()
        {
            // Each pack gets its own folder with a pack.json, under the StreamingAssets of the
            // test's data folder.
            var streaming = Path.Combine(folder, "StreamingAssets", "Localization");
            foreach (var (dir, name, guid) in new[] { ("a", "Pack A", GuidA), ("b", "Pack B", GuidB) })
            {
                Directory.CreateDirectory(Path.Combine(streaming, dir));
                // Author "a" and each pack's name and GUID show up later in the settings labels.
                File.WriteAllText(Path.Combine(streaming, dir, "pack.json"),
                    $"{{ \"DisplayName\": \"{name}\", \"Guid\": \"{guid}\", \"Description\": \"\", \"Author\": \"a\", \"AuthorDescription\": \"\" }}");
            }
            // The old streaming path is saved before SetPaths changes it, so Dispose can restore
            // it.
            restoreStreaming = Application.streamingAssetsPath;
            Engine.SetPaths(folder, Path.GetDirectoryName(streaming));
            Localizer.Initialize(streaming, GuidA, GuidA);
        }

        /// <summary>
        /// A new game, then the pause menu's settings page: Escape, then its fourth tab.
        /// </summary>
        private static void OpenSettings()
        {
            NewGame();
            Press(KeyCode.Escape);
            // Index 3 on the pause tabs is the settings page.
            Choose(3);
            Assert.Equal("SettingsTabs", Active);
        }

        /// <summary>
        /// Reads the global value of the sound engine RTPC kept in the SoundSettings field named
        /// name + "VolumeRtpc", to confirm the volume reached the sound engine.
        /// </summary>
        private static float Rtpc(string name) =>
            Get<AK.Wwise.RTPC>(Object.FindObjectOfType<SoundSettings>(), name + "VolumeRtpc").GetGlobalValue();

        /// <summary>
        /// Sound settings are saved as floats under this prefix.
        /// </summary>
        private static float Pref(string key) => PlayerPrefs.GetFloat("JalneNix.SoundSettings." + key);

        /// <summary>
        /// Display settings are saved as ints under this prefix.
        /// </summary>
        private static int Display(string key) => PlayerPrefs.GetInt("JalneNix.GraphicsSettings.DisplaySettingsSet." + key);

        [Fact]
        public void J34_SettingsPagesSetVolumesDisplayAndLanguageKeptAcrossARestart()
        {
            UseTwoPacks();
            OpenSettings();

            // Sound: master down one step, BGM down two.
            Press(KeyCode.Return);
            Assert.Equal("Sound", Active);
            // Left lowers the master volume one step. Down moves to BGM, and two Lefts lower it
            // twice. With steps of 0.1 this gives 1 → 0.9 and 1 → 0.8.
            foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow }) Press(key);
            Assert.Equal(0.9f, Pref("MasterVolume"), 4);
            Assert.Equal(0.8f, Pref("BGMVolume"), 4);
            Assert.Equal(0.8f, Rtpc("bgm"), 4);
            // The SE slider was never touched, so no key is written for it.
            Assert.False(PlayerPrefs.HasKey("JalneNix.SoundSettings.SEVolume"));

            // Display: 1280x720 applied, then kept from the dialog.
            Press(KeyCode.X);
            Choose(1);
            Assert.Equal("Graphics", Active);
            // Only the open page's group is tagged visible.
            Assert.Equal(new[] { "Hidden", "Show" }, new[] { "Sound", "Graphics" }.Select(g => Find<SkeuMenuGroup>(g).State.Tags["Visibility"]));
            Assert.Equal(("FullScreenWindow", "1920x1080"), (TextOf("ModeLabel"), TextOf("ResolutionLabel")));
            // Down moves to the resolution row, and Left picks 1280x720 from 1920x1080.
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Choose(2);
            Assert.Equal("DialogGroup", Active);
            // Applying changes the screen at once, before the keep-or-revert dialog is answered.
            Assert.Equal(1280, Screen.width);
            Press(KeyCode.Return);
            Assert.Equal("Graphics", Active);
            // Only after Return keeps the change are width, height and mode written to
            // PlayerPrefs.
            Assert.Equal(new[] { 1280, 720, (int)FullScreenMode.FullScreenWindow }, new[] { "Width", "Height", "FullScreenMode" }.Select(Display));

            // Gameplay: the second language pack.
            Press(KeyCode.X);
            Choose(2);
            Assert.Equal("Pack A", TextOf("LanguageLabel"));
            // Right on the language row moves to the second pack. The switch takes effect and its
            // GUID is saved at once.
            Press(KeyCode.RightArrow);
            Assert.Equal("Pack B", Localizer.Instance.CurrentPack.DisplayName);
            Assert.Equal(GuidB, PlayerPrefs.GetString(LocalizationManager.LocalizationPackGuidKey));
            Assert.Equal("Pack B " + GuidB, TextOf("LanguageDetail"));
            NoErrors();

            // Restart: a new process on the same data folder, its screen and sound engine at defaults.
            EndGame();
            // The screen and the BGM RTPC are reset to other values before Register, so the checks
            // below can only pass if the restart restores them from PlayerPrefs.
            Screen.SetResolution(640, 360, FullScreenMode.Windowed);
            new AK.Wwise.RTPC { Name = "bgm" }.SetGlobalValue(0f);
            Register();
            OpenSettings();
            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            // SE had no saved value and comes back at its default 1. Values are rounded to 4
            // places to absorb float error.
            Assert.Equal(new[] { 0.9f, 0.8f, 1f }, new[] { "Master", "BGM", "SE" }.Select(v => (float)Math.Round(Find<SkeuMenuItemVolume>(v).Volume, 4)));
            Assert.Equal(0.8f, Rtpc("bgm"), 4);
            Assert.Equal("1280x720", TextOf("ResolutionLabel"));
        }

        [Fact]
        public void RevertedDisplayIsNotKeptAndLeavingUnsavedChangesAsksFirst()
        {
            // Fixes the starting mode, so the revert below has a known resolution to return to.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            OpenSettings();

            // Nothing changed: cancel leaves at once.
            Choose(1);
            // With nothing changed on the graphics page, cancel goes straight back to the tabs
            // without a dialog.
            Press(KeyCode.X);
            Assert.Equal("SettingsTabs", Active);

            Choose(1);
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Choose(2);
            Assert.Equal(1280, Screen.width);
            // Index 1 in the apply dialog reverts. The screen returns to 1920, and the saved width
            // stays 1920.
            Choose(1);
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1920, Display("Width"));

            // Cancel with 1280x720 unsaved: "Stay" keeps the page, "Leave" leaves it.
            Press(KeyCode.X);
            Assert.Equal("DialogGroup", Active);
            Assert.Equal("Discard", TextOf("DialogTitle"));
            Choose(1);
            Assert.Equal("Graphics", Active);
            Press(KeyCode.X);
            // Index 0 leaves the page. The unsaved choice is dropped and the screen stays at 1920.
            Choose(0);
            Assert.Equal("SettingsTabs", Active);
            Assert.Equal(1920, Screen.width);
        }

        [Fact]
        public void ObsoleteSettingsManagersKeepVolumesAndSwitchLanguage()
        {
            UseTwoPacks();
            // A saved master volume of 0.5 is set before the manager loads. BGM and SE have no
            // saved value.
            PlayerPrefs.SetFloat("Settings.Sound.MasterVolume", 0.5f);
            var root = Node("OldSettings");
            // The root stays inactive while components are added and their fields assigned. Awake
            // therefore runs only at SetActive(true), with every reference already set.
            root.SetActive(false);
            var t = root.transform;
            Events(t);
            var sliders = new[] { "MasterSlider", "BGMSlider", "SESlider" }.Select(n => Add<Slider>(Node(n, t))).ToArray();
            var mixer = new UnityEngine.Audio.AudioMixer();
            var sound = Add<JalneNix.Settings.SoundSettingsManager>(Node("SoundSettingsManager", t), "MasterVolumeSlider", sliders[0],
                "BGMVolumeSlider", sliders[1], "SEVolumeSlider", sliders[2], "Mixer", mixer,
                "MasterVolumeParameter", "Master", "BGMVolumeParameter", "BGM", "SEVolumeParameter", "SE");
            var language = Add<Seldemex.Utilities.UITweaks.HorizontalSwitch>(Node("LanguageSwitch", t), "mainText", Label("LanguageText", t));
            Add<JalneNix.Settings.SystemSettingsManager>(Node("SystemSettingsManager", t), "Language", language,
                "DisplayNameText", Label("PackName", t), "DescriptionText", Label("PackText", t),
                "AuthorNameText", Label("PackAuthor", t), "AuthorDescriptionText", Label("PackAuthorText", t));
            root.SetActive(true);
            Engine.Step(2);

            // Awake loads the sliders and sets the mixer in decibels; disabling saves the sliders.
            Assert.Equal(new[] { 0.5f, 1f }, sliders.Take(2).Select(s => s.value));
            Assert.True(mixer.GetFloat("Master", out var master) && mixer.GetFloat("SE", out var se) && se == 0f);
            // The mixer gets 10·log10(slider value): 0.5 gives −3.0103 dB and 1 gives 0 dB, as the
            // SE check above shows.
            Assert.Equal(-3.0103f, master, 3);
            sliders[1].value = 0.25f;
            // Disabling the manager writes the current slider values, so BGM's 0.25 is saved.
            sound.gameObject.SetActive(false);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("Settings.Sound.BGMVolume"));

            // Right on the language switch selects and saves the second pack.
            Assert.Equal("Pack A", TextOf("PackName"));
            // The switch must be selected for the arrow key to reach it.
            language.Select();
            Press(KeyCode.RightArrow);
            Assert.Equal(GuidB, Localizer.Instance.CurrentPack.Guid);
            Assert.Equal(GuidB, PlayerPrefs.GetString(LocalizationManager.LocalizationPackGuidKey));
            Assert.Equal("Author: a", TextOf("PackAuthor"));
        }

        #endregion

        #region J35 HUD

        [Fact]
        public void J35_HudStickersGlyphsPanelsAndProgress()
        {
            NewGame();
            var hud = MainSystem.Instance.HUDManagerInstance;
            Player.PlayerMaxSP = 4;
            Player.PlayerMaxHP = 5;
            Player.PlayerHP = 3;
            // The hundred frames let the HUD finish building before SP is changed.
            Engine.Step(100);
            Player.PlayerSP = 1;
            Engine.Step();

            // HP tips: one per max HP, filled up to HP. SP tips: one per max SP, lit up to SP.
            Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f }, Find<RectTransform>("HpTips").GetComponentsInChildren<UIStatusStickerHpTip>()
                .Select(h => h.transform.Find("TipFill").GetComponent<Image>().fillAmount));
            var spTips = Enumerable.Range(0, 5).Select(i => Find<RectTransform>("SpTips").GetChild(i).gameObject).ToArray();
            // The SP tip container holds five slots. Max SP 4 shows the first four, and SP 1
            // colours the first cyan and the rest gray.
            Assert.Equal(new[] { true, true, true, true, false }, spTips.Select(g => g.activeSelf));
            Assert.Equal(new[] { Color.cyan, Color.gray, Color.gray, Color.gray }, spTips.Take(4).Select(g => g.GetComponent<Image>().color));

            // Soul glyphs: one per max SP, shown up to SP (regenerating meanwhile, 0.7 a second).
            Engine.Step(35);
            var glyphs = Find<RectTransform>("Glyphs").GetComponentsInChildren<Image>();
            Assert.Equal(4, glyphs.Length);
            Assert.Equal((1f, 0f), (glyphs[0].color.a, glyphs[3].color.a));
            // Glyphs added when max SP grows stay hidden above SP.
            Player.PlayerMaxSP = 6;
            Engine.Step();
            glyphs = Find<RectTransform>("Glyphs").GetComponentsInChildren<Image>();
            // Raising max SP to 6 adds two glyphs. Both stay hidden because SP is below them.
            Assert.Equal((6, 0f, 0f), (glyphs.Length, glyphs[4].color.a, glyphs[5].color.a));

            // HUD components hide while locked; panels switch by name.
            var sticker = Find<RectTransform>("HpSticker");
            var shown = sticker.anchoredPosition.x;
            // Lock returns a handle that keeps the HUD hidden until it is disposed. After 150
            // frames the sticker has moved 20 units left, and after release it moves back.
            var hidden = hud.HideHUDComponents.Lock();
            Engine.Step(150);
            Assert.Equal(shown - 20f, sticker.anchoredPosition.x);
            hidden.Dispose();
            Engine.Step(150);
            Assert.Equal(shown, sticker.anchoredPosition.x);
            // HideAll then Show by name leaves only PanelB active.
            hud.HideAll();
            hud.Show("PanelB");
            Assert.True(GameObject.Find("PanelB") && !GameObject.Find("PanelA"));

            // Progress panel: shown with its message while a handle is held.
            var saving = Sys<UIProgressPanel>().Add(new LocalizedString("UI/System/Progress_SavingMessage"));
            Engine.Step(60);
            Assert.Equal("セーブ中…", TextOf("ProgressLabel"));
            Assert.Equal(1f, Alpha("ProgressFade"));
            saving.Dispose();
            Engine.Step(60);
            Assert.Equal(0f, Alpha("ProgressFade"));
            NoErrors();
        }

        [Fact]
        public void PossessedBodyInfoAndGuideTutorialAreaAndOpeningAnimation()
        {
            NewGame();
            var players = Players;

            // Liberated, then possessing a Mu: its name, icon and operation guide show.
            var turn = Set(new LocalizedOperationGuideItem(), "keyNameMode", LocalizedOperationGuideItem.LocalizedOperationGuideItemKeyNameMode.Custom,
                "keyNameCustom", new ReactiveLocalizedString("Guide/Arrows", "←→"), "description", new ReactiveLocalizedString("Guide/Turn", "Turn"));
            var info = Set(ScriptableObject.CreateInstance<PossessableInfoAsset>(), "displayName", new ReactiveLocalizedString("Possessable/Mu", "Mu"),
                "icon", NewSprite(), "guide", Set(new LocalizedOperationGuide(), "guideItems", new[] { turn }));
            var muObject = new GameObject("Mu");
            var renderer = muObject.AddComponent<SpriteRenderer>();
            renderer.material = new Material(Shader.Find("Sprites/Default"));
            // Flagged as possessable through Act, with the info asset that supplies the name, icon
            // and guide shown in the HUD.
            var mu = Add<AmorphousMu>(muObject, "rigidbody2D", muObject.AddComponent<Rigidbody2D>(), "spriteRenderer", renderer,
                "_IsPossessableWithActable", true, "possessableInfo", info);
            // V is pressed before Act. The test expects the body to become the current one after
            // 90 frames.
            Press(KeyCode.V);
            mu.Act();
            Engine.Step(90);
            Assert.Same(mu, players.CurrentPlayerSubject.CurrentBody);
            Assert.Equal("Mu", TextOf("InfoName"));
            Assert.Equal(Color.white, Find<Image>("InfoIcon").color);
            var guide = Find<TextMeshProUGUI>("GuideText");
            // The guide text ends with the spacing the guide panel appends after each item.
            Assert.Equal(("←→ Turn     ", 1f), (guide.text, guide.color.a));

            // A tutorial area shows its message while the player stands in it.
            var area = new GameObject("TutorialArea");
            // The area is built inactive and away from the player. It is activated there first, so
            // the player's entry is only counted once it is moved onto Yokaze.
            area.SetActive(false);
            var away = new Vector3(50f, 50f, 0f);
            area.transform.position = away;
            Add<BoxCollider2D>(area).isTrigger = true;
            Add<FieldTutorial>(area, "entry", new TutorialEntry { keyIds = new JalneNix.Operation.KeyId[0], messageFormat = new LocalizedString("Tutorial/Jump", "Jump") });
            area.SetActive(true);
            Engine.Step(2);
            area.transform.position = players.Yokaze.transform.position;
            Engine.Step(90);
            Assert.Equal(("Jump", 1f), (Find<TextMeshProUGUI>("TutorialText").text, Alpha("TutorialFade")));
            area.transform.position = away;
            Engine.Step(90);
            // Once the area is moved away again, the tutorial fades out.
            Assert.Equal(0f, Alpha("TutorialFade"));

            // The opening animation plays once per save, its canvas under the HUD camera.
            var canvases = new[] { "Opening", "Opening2" }.Select(n =>
            {
                var opening = new GameObject(n).AddComponent<JalneNix.UI.Instant.OpeningAnimation>();
                var canvas = Node(n + "Canvas", opening.transform);
                Set(opening, "OpeningCanvas", canvas);
                // Both animations initialize during the same save. Only the first shows its
                // canvas, which is moved under the HUD camera. The second stays inactive because
                // the opening has already played for this save.
                opening.Initialize();
                return canvas;
            }).ToArray();
            Assert.True(canvases[0].activeSelf);
            Assert.Equal("HUDCamera", canvases[0].transform.parent.name);
            Assert.False(canvases[1].activeSelf);
            NoErrors();
        }

        #endregion
    }
}
