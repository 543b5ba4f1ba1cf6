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
    /// title with the menus the editor's MainSystem prefab holds, driven by the stand-in keyboard.
    /// </summary>
    public class MenuTests : IDisposable
    {
        private const string GuidA = "aaaaaaaa-0000-4000-8000-000000000001";
        private const string GuidB = "bbbbbbbb-0000-4000-8000-000000000002";

        private readonly string folder;
        private string restoreStreaming;

        public MenuTests()
        {
            folder = TestUtil.FreshEngine();
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            SaveUnitLoading.ReserveSaveSlotToLoad(null);
            Register();
        }

        public void Dispose()
        {
            if (restoreStreaming != null)
            {
                Engine.SetPaths(folder, restoreStreaming);
                Localizer.Initialize(Path.Combine(restoreStreaming, "Localization"), JapanesePack, JapanesePack);
            }
            EndGame();
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        }

        #region Building

        private static RectTransform Ui(string name, Transform parent) => Node(name, parent).AddComponent<RectTransform>();

        private static Text Label(string name, Transform parent) => Add<Text>(Ui(name, parent).gameObject);

        private static Image Img(string name, Transform parent) => Add<Image>(Node(name, parent));

        private static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        private static SkeuMenuGroup Group(string name, Transform parent, bool returnByCancel = true) =>
            Add<SkeuMenuGroup>(Node(name, parent), "showOnActivate", true, "returnByCancel", returnByCancel);

        private static SkeuMenuItem MenuItem(string name, SkeuMenuGroup group) =>
            Add<SkeuMenuItem>(Node(name, group.transform), "hostMenuGroup", group);

        private static UIConfirmDialog Dialog(string name, Transform parent)
        {
            var group = Group(name + "Group", parent);
            return Add<UIConfirmDialog>(Node(name, parent), "targetMenuGroup", group, "titleText", Label(name + "Title", parent),
                "messageText", Label(name + "Message", parent), "okText", Label(name + "Ok", parent),
                "cancelText", Label(name + "Cancel", parent), "okButton", MenuItem("Ok", group), "cancelButton", MenuItem("Cancel", group));
        }

        private static ItemPreviewer Previewer(string name, Transform parent) => Add<ItemPreviewer>(Node(name, parent),
            "iconImage", Img(name + "Icon", parent), "displayNameText", Label(name + "Name", parent), "descriptionText", Label(name + "Text", parent));

        private static ItemDictionaryEntry Entry(string name, string className, int cap, bool usable)
        {
            AssetRegistry.Register(name + "Icon", NewSprite());
            return new ItemDictionaryEntry
            {
                Name = name, ClassName = className, UseEntry = true, IsGroupable = true, MaxGroupingCount = cap,
                IsUsable = usable, ShowUse = usable, DoConsume = usable, IsThrowable = usable, ShowThrow = usable,
                DisplayName = new LocalizedString("Item/DisplayName/" + name, name),
                Description = new LocalizedString("Item/Description/" + name, name + " text"),
                ItemIconReference = new AssetReferenceSprite(name + "Icon")
            };
        }

        /// <summary>
        /// The host's MainSystem prefab with the menus of J31-J35 added (item entries, screw counter,
        /// pause menu with item, system and shinen pages, shop and obsolete shop, HUD parts), a new
        /// game started from the title, then the scene's persistent UnityEvent calls made.
        /// </summary>
        private static void StartGame()
        {
            var main = BuildMainSystemPrefab();
            var holder = main.transform.parent;
            var t = main.transform;
            var ms = main.GetComponent<MainSystem>();
            var hud = Get<HUDManager>(ms, "_HUDManagerInstance");
            var ui = hud.transform;
            var players = main.GetComponentInChildren<PlayerSystem>(true);
            var yokaze = Get<GameObject>(players, "DefaultBodyPrefab");

            // Items: dictionary, lantern light on the body and screw counter.
            var entries = Get<ItemDictionaryEntryList>(Get<ItemDictionary>(ms, "itemDictionary"), "_Entries");
            entries.Add(Entry("GreenTea", "ItemGreenTea", 3, true));
            entries.Add(Entry("Lantern", "ItemLantern", 1, false));
            Node("ItemLanternLight", yokaze.transform).SetActive(false);
            Add<UIHUDScrews>(Node("Screws", ui), "screwsText", Label("ScrewsText", ui));

            // Pause menu: tabs, item page with its commands and detail view, system and shinen pages.
            var pause = Node("PauseMenu", ui);
            var root = Node("PauseRoot", pause.transform).transform;
            var tabs = Group("Tabs", root);
            foreach (var tab in new[] { "ItemsTab", "SystemTab", "ShinenTab" }) MenuItem(tab, tabs);
            Set(players, "_PauseMenu", Add<PauseMenu>(pause, "_HUDManager", hud, "pauseMenuRoot", root.gameObject,
                "defaultMenuGroup", tabs, "statusPanel", Add<SkeuAnimatableGroup>(Node("Status", root))));
            var row = Node("ItemRow", holder);
            Add<UISystemMenuItemPageListItem>(row, "autoFindParentMenuGroupIfNeeded", true, "itemIconImage", Add<Image>(row),
                "itemDisplayNameText", Label("RowName", row.transform), "itemCountText", Label("RowCount", row.transform));
            var command = Node("CommandRow", holder);
            Add<UICommandMenuItem>(command, "autoFindParentMenuGroupIfNeeded", true, "labelText", Label("CommandLabel", command.transform));
            var items = Group("Items", root);
            var page = Add<UISystemMenuItemPage>(Node("ItemPage", root), "itemsMenuGroup", items, "itemsMenuItemPrefab", row,
                "commandsMenuGroup", Add<UICommandMenuGroup>(Node("Commands", root), "showOnActivate", true, "menuItemPrefab", command));
            Add<UISystemMenuItemPageItemDetailView>(Node("ItemDetail", root), "targetMenuGroup", items, "itemIconImage", Img("DetailIcon", root),
                "itemDisplayNameText", Label("DetailName", root), "itemDescriptionText", Label("DetailDescription", root),
                "updateMode", Seldemex.Utilities.Math.UpdateMode.Unscaled);
            var system = Group("System", root);
            MenuItem("Reload", system);
            MenuItem("ToTitle", system);
            Add<UISystemMenuSystemPage>(Node("SystemPage", root), "fade", Fade(Node("SystemFade", root)));
            var shinen = Node("ShinenItem", holder).transform;
            var category = Node("ShinenCategory", holder).transform;
            Add<UIShinenView>(Node("ShinenView", root), "categoriesRoot", Ui("Categories", root), "categoryMenu", Group("Shinen", root),
                "shinenCategoryItemPrefab", Add<UIShinenCategory>(category.gameObject, "shinenItemsRoot", Ui("Entries", category),
                    "categoryTitleText", Label("CategoryTitle", category), "shinenItemPrefab", Add<UIShinenItem>(shinen.gameObject,
                        "dateText", Label("Date", shinen), "titleText", Label("Title", shinen), "locationText", Label("Location", shinen))));
            var memory = new ShinenInfo { id = "S1", title = new LocalizedString("Shinen/S1", "First light"), location = new LocalizedString("Shinen/L1", "Ruins"), date = new ShinenDate() };
            Set(ms, "shinenData", Set(ScriptableObject.CreateInstance<ShinenData>(), "categories", new[]
            {
                new ShinenCategoryInfo { id = "C", title = new LocalizedString("Shinen/C", "Memories"), shinens = new ShinenCategoryInfo.ShinenInfoList { memory } }
            }));

            // Shop: entry list, previewer and confirm dialog.
            var shopNode = Node("Shop", ui).transform;
            var shopRow = Node("ShopRow", holder);
            Add<UIShopDataEntryListViewItem>(shopRow, "autoFindParentMenuGroupIfNeeded", true, "itemIconImage", Add<Image>(shopRow),
                "itemDisplayNameText", Label("ShopName", shopRow.transform), "itemPriceText", Label("Price", shopRow.transform), "unpurchasableColor", Color.red);
            var list = Ui("ShopList", shopNode);
            var shop = Add<UIShop>(shopNode.gameObject, "listView", Add<UIShopDataEntryListView>(list.gameObject, "showOnActivate", true,
                    "returnByCancel", false, "listViewItemPrefab", shopRow, "itemRoot", list),
                "titleText", Label("ShopTitle", shopNode), "itemPreviewer", Previewer("Preview", shopNode), "confirmDialog", Dialog("Confirm", shopNode));

            // Obsolete shop on the HUD: GeneralItemList with a RegularItemListView on the legacy menus.
            Set(ms, "_UIOperationManagerInstance", Add<JalneNix.UI.UIOperation.UIOperationManager>(Node("UIOperation", t),
                "MonoColors", new[] { Color.white, Color.white, Color.white, Color.gray }));
            var legacyRow = Node("LegacyRow", holder);
            Add<RegularItemListViewItem>(legacyRow, "itemNameLabel", Label("LegacyName", legacyRow.transform),
                "itemIconImage", Img("LegacyIcon", legacyRow.transform), "itemSubLabel", Label("LegacyPrice", legacyRow.transform));
            var legacy = Node("LegacyShop", ui).transform;
            var panel = Node("LegacyPanel", legacy).transform;
            var rows = Ui("LegacyRows", panel);
            var view = Add<RegularItemListView>(panel.gameObject, "elementTemplete", legacyRow, "elementRoot", rows, "itemsPerPage", 5,
                "itemHeight", 40, "menuGroup", Add<RegularItemListViewMenuGroup>(rows.gameObject, "AutoSelectDefaultNode", true),
                "scrollTarget", rows, "scrollMask", Ui("LegacyMask", panel), "upMarker", Img("Up", panel), "downMarker", Img("Down", panel));
            Set(hud, "shopPanel", Add<Shop>(legacy.gameObject, "target", panel.gameObject,
                "itemList", Add<GeneralItemList>(panel.gameObject, "view", view, "previewer", Previewer("LegacyPreview", legacy))));

            // HUD: panels, HP and SP stickers, soul glyphs, progress, tutorial, possessable info.
            var tip = Ui("HpTip", holder);
            var tipTemplate = Add<UIStatusStickerHpTip>(tip.gameObject, "tipImage", Img("TipFill", tip), "line", Img("TipLine", tip),
                "filledColor", Color.green, "damagedColor", Color.red);
            var hp = Ui("HpSticker", ui);
            var sp = Node("SpSticker", ui);
            var spTips = Ui("SpTips", sp.transform);
            for (int i = 0; i < 5; i++) Add<Image>(Ui("SpTip" + i, spTips).gameObject);
            Set(hud, "Panels", new[] { Node("PanelA", ui), Node("PanelB", ui) }, "hudComponents", new Object[]
            {
                Add<UIStatusSticker>(Node("StatusSticker", ui), "hudManager", hud,
                    "hpSticker", Add<UIStatusStickerHp>(hp.gameObject, "tipsRoot", Ui("HpTips", hp), "templateTipHeadBottom", tipTemplate,
                        "templateTipBottom", tipTemplate, "templateTipTop", tipTemplate),
                    "spSticker", Add<UIStatusStickerSp>(sp, "tipsRoot", spTips, "tipActiveColor", Color.cyan, "tipInactiveColor", Color.gray))
            });
            var canvas = Ui("HUDCanvas", ui);
            Add<Canvas>(canvas.gameObject);
            var glyph = Ui("Glyph", holder).gameObject;
            var soul = Add<UISoulGlyphsManager>(Node("SoulGlyphs", canvas), "glyphsRoot", Ui("Glyphs", canvas), "glyphSprites", new[] { NewSprite() },
                "glyphTemplate", Add<UISoulGlyph>(glyph, "glyphImage", Add<Image>(glyph), "glyphParticleSystem", Add<ParticleSystem>(glyph)));
            var tutorial = Add<UITutorial>(Node("Tutorial", ui), "fade", Fade(Node("TutorialFade", ui)),
                "messageText", Add<TextMeshProUGUI>(Node("TutorialText", ui)), "inputReceiver", players.InputReceiverMain);
            var info = Ui("InfoContainer", Node("PossessableInfo", ui).transform);
            Add<UIPossessableInfo>(info.parent.gameObject, "container", info, "displayNameText", Label("InfoName", info), "iconImage", Img("InfoIcon", info),
                "uiOperationGuide", Add<UIOperationGuide>(Node("OperationGuide", ui), "guideText", Add<TextMeshProUGUI>(Node("GuideText", ui))));
            Set(main.GetComponentInChildren<CameraManager>(true), "HUDCamera", Add<Camera>(Node("HUDCamera", t)));

            Set(ms, "subsystems", Get<Object[]>(ms, "subsystems").Concat(new Object[] { shop, tutorial }).ToArray(),
                "GameContextHolder", Get<MonoBehaviour[]>(ms, "GameContextHolder").Concat(new MonoBehaviour[] { page, soul }).ToArray());
            AssetRegistry.Register(MainSystemKey, main);

            NewGame();

            foreach (var tab in new[] { "Items", "System", "Shinen" })
                Find<SkeuMenuItem>(tab + "Tab").OnSubmitObservable.Subscribe(_ => Find<SkeuMenuGroup>(tab).EnterMenuGroup());
            Get<UnityEvent>(Object.FindObjectOfType<UISystemMenuItemPage>(), "togglePause")
                .AddListener(Players.TogglePause);
            var systemPage = Object.FindObjectOfType<UISystemMenuSystemPage>();
            Find<SkeuMenuItem>("Reload").OnSubmitObservable.Subscribe(_ => systemPage.ButtonReload());
            Find<SkeuMenuItem>("ToTitle").OnSubmitObservable.Subscribe(_ => systemPage.ButtonReturnToTitle());
            Object.FindObjectOfType<UIShopDataEntryListView>().OnCancel.AddListener(Sys<UIShop>().CloseShop);
        }

        private static T Sys<T>() where T : ISubsystem => SubsystemManager.GetSystem<T>();

        private static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(c => c.name == name);

        private static string TextOf(string name) => Find<Text>(name).text;

        private static float Alpha(string name) => Find<Image>(name).color.a;

        private static string Active => SkeuManager.Instance.ActiveMenuGroup?.name;

        private static bool Frozen => Sys<TimeManager>().IsGameSequenceFreezed;

        private static ItemSystem Items => Sys<ItemSystem>();

        private static PlayerInfo Player => Saves.GameContext.s_PlayerInfo;

        private static ItemGroup Group(string itemName) => Items.Items.FirstOrDefault(g => g.ItemTemplete.Name == itemName);

        private static GameObject LanternLight => Players.Yokaze.transform.Find("ItemLanternLight").gameObject;

        private static void Press(KeyCode key, int frames = 30)
        {
            StandInKeyboard.Press(key);
            Engine.Step(frames);
        }

        /// <summary>
        /// Submits the item at index of the active group, moving there from its top.
        /// </summary>
        private static void Choose(int index)
        {
            for (int i = 0; i < 4; i++) Press(KeyCode.UpArrow, 2);
            for (int i = 0; i < index; i++) Press(KeyCode.DownArrow, 2);
            Press(KeyCode.Return);
        }

        #endregion

        #region J31 Items

        [Fact]
        public void J31_PickUpNoticeGroupsCommandsAndScrewCounter()
        {
            StartGame();
            var got = 0;
            var tea = new GameObject("Tea").AddComponent<FieldItem>();
            tea.SetItem("GreenTea", 2);
            Get<UnityEvent>(tea, "OnGet").AddListener(() => got++);
            Engine.Step();
            tea.Act();
            Engine.Step(2);
            Assert.False(tea);
            Assert.Equal((1, 2), (got, Group("GreenTea").Count));
            Assert.Equal("GreenTea x2", Find<ItemGetElement>("ItemGetElement(Clone)").GetComponentInChildren<Text>().text);

            Assert.Null(Items.AddItem("Screw", 42));
            Items.AddItem("Lantern");
            Engine.Step();
            Assert.Equal(new[] { "GreenTea", "Screw", "Lantern" }, Items.Items.Select(g => g.ItemTemplete.Name));
            Assert.Equal("000042", TextOf("ScrewsText"));

            Group("Screw").Throw(2);
            Assert.Equal(40, Group("Screw").Count);
            var lantern = Group("Lantern");
            Assert.Equal(CustomCommandAfterInvokeActionType.Unpause, lantern.CustomCommand("つかう"));
            Assert.Equal("しまう", lantern.ItemTemplete.GetCommands().CustomCommands.Single().CommandName);
            NoErrors();
        }

        [Fact]
        public void PouchGroupsEqualItemsUpToTheirCap()
        {
            StartGame();
            Assert.Null(Items.AddItem("GreenTea", 2, false));
            Items.AddItem(Items.CreateItem("GreenTea"), 1, false);
            Assert.Equal("You can't have it any more", Items.AddItem("GreenTea").Message);
            Assert.Equal(3, Assert.Single(Items.Items).Count);

            // Units added before the cap stay; no notice is sent.
            Assert.NotNull(Items.AddItem("Lantern", 2));
            Assert.Equal(1, Group("Lantern").Count);
            Assert.Empty(Object.FindObjectsOfType<ItemGetElement>());
            Assert.Throws<ArgumentException>(() => Items.AddItem("Nothing"));

            // A full pouch leaves the field item where it is.
            var lantern = new GameObject("FieldLantern").AddComponent<FieldItem>();
            lantern.SetItem("Lantern", 1);
            lantern.Act();
            Engine.Step();
            Assert.True(lantern);
        }

        #endregion

        #region J32 Shop

        /// <summary>
        /// A FieldShop with tea at 10 and a lantern at 50, acted on holding the given screws.
        /// </summary>
        private static UIShop OpenShop(int screws)
        {
            StartGame();
            Items.AddItem("Screw", screws, false);
            var field = new GameObject("ShopKeeper").AddComponent<JalneNix.EventSystem.FieldShop>();
            Set(field, "shopData", new ShopData(new LocalizedString("Shop/Title", "Tea shop"), new[]
            {
                new ShopDataEntry { ItemDictionaryName = "GreenTea", Price = 10, Capacity = 5 },
                new ShopDataEntry { ItemDictionaryName = "Lantern", Price = 50, Capacity = 1 }
            }));
            field.Act();
            Engine.Step(30);
            return Sys<UIShop>();
        }

        [Fact]
        public void J32_ShopBuysWithScrewsAfterConfirmAndCancelCloses()
        {
            var shop = OpenShop(30);
            var rows = Object.FindObjectsOfType<UIShopDataEntryListViewItem>();
            Assert.True(shop.IsRunning && Frozen);
            Assert.Equal("Tea shop", TextOf("ShopTitle"));
            Assert.Equal(new[] { "GreenTea", "Lantern" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
            Assert.Equal(Color.red, rows[1].transform.Find("Price").GetComponent<Text>().color);
            Assert.Equal("GreenTea", TextOf("PreviewName"));

            Press(KeyCode.Return);
            Assert.Equal("ConfirmGroup", Active);
            Assert.EndsWith("を ￥10 で購入しますか？", TextOf("ConfirmMessage"));
            Press(KeyCode.Return);
            Assert.Equal((20, 1, "000020", "ShopList"), (Group("Screw").Count, Group("GreenTea").Count, TextOf("ScrewsText"), Active));

            Press(KeyCode.X);
            Assert.False(shop.IsRunning || Frozen);
            Assert.Null(Active);
            Assert.False(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            NoErrors();
        }

        [Fact]
        public void ShopRefusesAPurchaseWhenScrewsRunShort()
        {
            // Too few screws for the lantern: no dialog is offered.
            var shop = OpenShop(30);
            Choose(1);
            Assert.Equal("ShopList", Active);
            Assert.Contains(Engine.LogMessages, m => m.Message == "ネジがたりません。");

            // Screws spent while the dialog is open: the confirm checks again and buys nothing.
            Choose(0);
            Group("Screw").Throw(25);
            Press(KeyCode.Return);
            Assert.Equal(5, Group("Screw").Count);
            Assert.Null(Group("GreenTea"));
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Error && m.Message == "ネジがたりません。");

            Group("Screw").Throw(5);
            Press(KeyCode.Return);
            Assert.Contains(Engine.LogMessages, m => m.Message == "ネジがありません。");
            Assert.Throws<InvalidOperationException>(() => shop.StartShop(new ShopData(), null));
        }

        [Fact]
        public void ObsoleteShopListsEntriesWithPricesAndClosesOnSelection()
        {
            StartGame();
            var shop = MainSystem.Instance.HUDManagerInstance.ShopPanel;
            var closed = false;
            shop.Show(new[] { new ShopEntry { ItemDictionaryName = "GreenTea", Price = 10 }, null, new ShopEntry { ItemDictionaryName = "Lantern", Price = 50 } })
                .Subscribe(_ => { }, () => closed = true);
            Engine.Step(5);

            var rows = Object.FindObjectsOfType<RegularItemListViewItem>();
            Assert.Equal(new[] { "GreenTea", "Lantern" }, rows.Select(r => r.transform.Find("LegacyName").GetComponent<Text>().text));
            Assert.Equal(new[] { "10", "50" }, rows.Select(r => r.transform.Find("LegacyPrice").GetComponent<Text>().text));
            Assert.Equal("GreenTea", TextOf("LegacyPreviewName"));
            Assert.Throws<InvalidOperationException>(() => shop.Show(new ShopEntry[0]));

            // The row's submit trigger selects it; the shop's own handler closes the list first.
            rows[1].SelectItem();
            Engine.Step();
            Assert.Equal("Lantern", Get<GeneralItemList>(shop, "itemList").Selected.Item.Name);
            Assert.True(closed);
            Assert.False(shop.InOperation || Find<Transform>("LegacyShop").Find("LegacyPanel").gameObject.activeSelf);
            Assert.Throws<NotSupportedException>(() => new JalneNix.EventSystem.Commands.ShowShop().Execute(null));
        }

        #endregion

        #region J33 Pause menu

        private static string[] Commands() => Object.FindObjectsOfType<UICommandMenuItem>()
            .Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetComponentInChildren<Text>().text).ToArray();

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
            StartGame();
            Items.AddItem("GreenTea", 2, false);
            Items.AddItem("Lantern", 1, false);
            Player.PlayerHP = 1;

            OpenItemPage();
            Assert.True(Frozen && Sys<BGMSystem>().SuppressionEffect.IsLocked);
            Assert.Equal(new[] { "GreenTea", "Lantern" }, Object.FindObjectsOfType<UISystemMenuItemPageListItem>()
                .Select(r => r.transform.Find("RowName").GetComponent<Text>().text));
            Assert.Equal(("GreenTea", "GreenTea text"), (TextOf("DetailName"), TextOf("DetailDescription")));
            Press(KeyCode.Return);
            Assert.Equal("Commands", Active);
            Assert.Equal(new[] { "使う", "すてる", "もどる" }, Commands());
            Press(KeyCode.Return);
            Assert.Equal(3, Player.PlayerHP);
            Assert.Equal("1", TextOf("RowCount"));
            Assert.Equal("Items", Active);

            // X back to the tabs; the shinen page lists the memories.
            Press(KeyCode.X);
            Choose(2);
            Assert.Equal("Shinen", Active);
            Assert.Equal(new[] { "Memories", "First light", "Ruins" }, new[] { "CategoryTitle", "Title", "Location" }.Select(TextOf));

            // Escape closes the whole menu and unpauses.
            Press(KeyCode.Escape);
            Assert.Null(Active);
            Assert.False(Frozen || Sys<BGMSystem>().SuppressionEffect.IsLocked);
            NoErrors();

            // System page: back to the title.
            Press(KeyCode.Escape);
            Choose(1);
            Choose(1);
            Engine.Step(60);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Assert.False(MainSystem.Instance);
        }

        [Fact]
        public void UseThrowAndCustomCommandOnTheLastItemOfAGroup()
        {
            StartGame();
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
            Choose(1);
            Assert.False(LanternLight.activeSelf);
            Assert.Equal("Items", Active);
            Choose(0);
            Choose(0);
            Assert.True(LanternLight.activeSelf);
            Assert.Null(Active);
            Assert.False(Frozen);
            Assert.Equal(1, Group("Lantern").Count);

            // Throwing the last tea removes it unused.
            Items.AddItem("GreenTea", 1, false);
            OpenItemPage();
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
            var streaming = Path.Combine(folder, "StreamingAssets", "Localization");
            foreach (var (dir, name, guid) in new[] { ("a", "Pack A", GuidA), ("b", "Pack B", GuidB) })
            {
                Directory.CreateDirectory(Path.Combine(streaming, dir));
                File.WriteAllText(Path.Combine(streaming, dir, "pack.json"),
                    $"{{ \"DisplayName\": \"{name}\", \"Guid\": \"{guid}\", \"Description\": \"\", \"Author\": \"a\", \"AuthorDescription\": \"\" }}");
            }
            restoreStreaming = Application.streamingAssetsPath;
            Engine.SetPaths(folder, Path.GetDirectoryName(streaming));
            Localizer.Initialize(streaming, GuidA, GuidA);
        }

        private static LocalizedString Text(string key) => new LocalizedString("UI/Settings/" + key, key);

        /// <summary>
        /// Settings screen: tabs entering the sound, graphics and gameplay pages (UISettings shows
        /// the entered one), built inactive and then woken as a loaded scene is.
        /// </summary>
        private static void BuildSettings()
        {
            var root = Node("Settings");
            root.SetActive(false);
            var t = root.transform;
            Add<LocalizationManager>(Node("Localization", t), "DefaultPackGuid", JapanesePack, "InitializeOnAwake", true);
            Events(t);
            var tabs = Group("SettingsTabs", t);
            Add<SkeuManager>(Node("SkeuManager", t), "defaultMenuGroup", tabs);

            var sound = Group("Sound", t);
            var volumes = new[] { "Master", "BGM", "SE" }.Select(n => Add<SkeuMenuItemVolume>(Node(n, sound.transform),
                "hostMenuGroup", sound, "volumeIndicator", Img(n + "Fill", t))).ToArray();
            var soundSettings = Add<SoundSettings>(Node("SoundSettings", t));
            foreach (var n in new[] { "master", "bgm", "se" }) Get<AK.Wwise.RTPC>(soundSettings, n + "VolumeRtpc").Name = n;
            Add<UISoundSettings>(Node("UISound", t), "soundSettings", soundSettings, "masterVolumeSlider", volumes[0],
                "bgmVolumeSlider", volumes[1], "seVolumeSlider", volumes[2]);

            var graphics = Group("Graphics", t, false);
            SkeuMenuItemCombo Combo(string name, SkeuMenuGroup group) =>
                Add<SkeuMenuItemCombo>(Node(name, group.transform), "hostMenuGroup", group, "label", Label(name + "Label", t));
            Add<UIGraphicsSettings>(Node("UIGraphics", t), "menuGroup", graphics, "fullScreenModeMenuItem", Combo("Mode", graphics),
                "resolutionMenuItem", Combo("Resolution", graphics), "applyMenuItem", MenuItem("Apply", graphics), "dialog", Dialog("Dialog", t),
                "applyDialogTitle", Text("Apply"), "applyDialogMessage", Text("Keep"), "applyDialogApplyLabel", Text("Keep"),
                "applyDialogRevertLabel", Text("Revert"), "cancelDialogTitle", Text("Discard"), "cancelDialogMessage", Text("Discard"),
                "cancelDialogApplyLabel", Text("Leave"), "cancelDialogRevertLabel", Text("Stay"));

            var gameplay = Group("Gameplay", t);
            Add<UIGameplaySettings>(Node("UIGameplay", t), "languageMenuItem", Combo("Language", gameplay),
                "languageDetailText", Label("LanguageDetail", t), "languageDetailFormat", "{0} {1}");

            var pages = new[] { sound, graphics, gameplay };
            var settings = Add<UISettings>(Node("UISettings", t), "pages", pages.Cast<SkeuAnimatableElement>().ToArray());
            for (int i = 0; i < pages.Length; i++)
            {
                var page = i;
                MenuItem(pages[i].name + "Tab", tabs).OnSubmitObservable.Subscribe(_ =>
                {
                    settings.ShowPage(page);
                    pages[page].EnterMenuGroup();
                });
            }

            root.SetActive(true);
            Engine.Step(30);
        }

        private static float Rtpc(string name) =>
            Get<AK.Wwise.RTPC>(Object.FindObjectOfType<SoundSettings>(), name + "VolumeRtpc").GetGlobalValue();

        private static float Pref(string key) => PlayerPrefs.GetFloat("JalneNix.SoundSettings." + key);

        private static int Display(string key) => PlayerPrefs.GetInt("JalneNix.GraphicsSettings.DisplaySettingsSet." + key);

        [Fact]
        public void J34_SettingsPagesSetVolumesDisplayAndLanguageKeptAcrossARestart()
        {
            UseTwoPacks();
            BuildSettings();

            // Sound: master down one step, BGM down two.
            Press(KeyCode.Return);
            Assert.Equal("Sound", Active);
            foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.LeftArrow }) Press(key);
            Assert.Equal(0.9f, Pref("MasterVolume"), 4);
            Assert.Equal(0.8f, Pref("BGMVolume"), 4);
            Assert.Equal(0.8f, Rtpc("bgm"), 4);
            Assert.False(PlayerPrefs.HasKey("JalneNix.SoundSettings.SEVolume"));

            // Display: 1280x720 applied, then kept from the dialog.
            Press(KeyCode.X);
            Choose(1);
            Assert.Equal("Graphics", Active);
            Assert.Equal(new[] { "Hidden", "Show" }, new[] { "Sound", "Graphics" }.Select(g => Find<SkeuMenuGroup>(g).State.Tags["Visibility"]));
            Assert.Equal(("FullScreenWindow", "1920x1080"), (TextOf("ModeLabel"), TextOf("ResolutionLabel")));
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Choose(2);
            Assert.Equal("DialogGroup", Active);
            Assert.Equal(1280, Screen.width);
            Press(KeyCode.Return);
            Assert.Equal("Graphics", Active);
            Assert.Equal(new[] { 1280, 720, (int)FullScreenMode.FullScreenWindow }, new[] { "Width", "Height", "FullScreenMode" }.Select(Display));

            // Gameplay: the second language pack.
            Press(KeyCode.X);
            Choose(2);
            Assert.Equal("Pack A", TextOf("LanguageLabel"));
            Press(KeyCode.RightArrow);
            Assert.Equal("Pack B", Localizer.Instance.CurrentPack.DisplayName);
            Assert.Equal(GuidB, PlayerPrefs.GetString(LocalizationManager.LocalizationPackGuidKey));
            Assert.Equal("Pack B " + GuidB, TextOf("LanguageDetail"));
            NoErrors();

            // Restart: a new process on the same data folder, its screen and sound engine at defaults.
            Engine.Reset();
            Screen.SetResolution(640, 360, FullScreenMode.Windowed);
            new AK.Wwise.RTPC { Name = "bgm" }.SetGlobalValue(0f);
            Register();
            Boot();
            Engine.Step(2);
            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            BuildSettings();
            Assert.Equal(new[] { 0.9f, 0.8f, 1f }, new[] { "Master", "BGM", "SE" }.Select(v => (float)Math.Round(Find<SkeuMenuItemVolume>(v).Volume, 4)));
            Assert.Equal(0.8f, Rtpc("bgm"), 4);
            Assert.Equal("1280x720", TextOf("ResolutionLabel"));
        }

        [Fact]
        public void RevertedDisplayIsNotKeptAndLeavingUnsavedChangesAsksFirst()
        {
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            BuildSettings();

            // Nothing changed: cancel leaves at once.
            Choose(1);
            Press(KeyCode.X);
            Assert.Equal("SettingsTabs", Active);

            Choose(1);
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Choose(2);
            Assert.Equal(1280, Screen.width);
            Choose(1);
            Assert.Equal(1920, Screen.width);
            Assert.False(PlayerPrefs.HasKey("JalneNix.GraphicsSettings.DisplaySettingsSet.Width"));

            // Cancel with 1280x720 unsaved: "Stay" keeps the page, "Leave" leaves it.
            Press(KeyCode.X);
            Assert.Equal("DialogGroup", Active);
            Assert.Equal("Discard", TextOf("DialogTitle"));
            Choose(1);
            Assert.Equal("Graphics", Active);
            Press(KeyCode.X);
            Choose(0);
            Assert.Equal("SettingsTabs", Active);
            Assert.Equal(1920, Screen.width);
        }

        [Fact]
        public void ObsoleteSettingsManagersKeepVolumesAndSwitchLanguage()
        {
            UseTwoPacks();
            PlayerPrefs.SetFloat("Settings.Sound.MasterVolume", 0.5f);
            var root = Node("OldSettings");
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
            Assert.Equal(-3.0103f, master, 3);
            sliders[1].value = 0.25f;
            sound.gameObject.SetActive(false);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("Settings.Sound.BGMVolume"));

            // Right on the language switch selects and saves the second pack.
            Assert.Equal("Pack A", TextOf("PackName"));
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
            StartGame();
            var hud = MainSystem.Instance.HUDManagerInstance;
            Player.PlayerMaxSP = 4;
            Player.PlayerMaxHP = 5;
            Player.PlayerHP = 3;
            Engine.Step(100);
            Player.PlayerSP = 1;
            Engine.Step();

            // HP tips: one per max HP, filled up to HP. SP tips: one per max SP, lit up to SP.
            Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f }, Find<RectTransform>("HpTips").GetComponentsInChildren<UIStatusStickerHpTip>()
                .Select(h => h.transform.Find("TipFill").GetComponent<Image>().fillAmount));
            var spTips = Enumerable.Range(0, 5).Select(i => Find<RectTransform>("SpTips").GetChild(i).gameObject).ToArray();
            Assert.Equal(new[] { true, true, true, true, false }, spTips.Select(g => g.activeSelf));
            Assert.Equal(new[] { Color.cyan, Color.gray, Color.gray, Color.gray }, spTips.Take(4).Select(g => g.GetComponent<Image>().color));

            // Soul glyphs: one per max SP, shown up to SP (regenerating meanwhile, 0.7 a second).
            Engine.Step(35);
            var glyphs = Find<RectTransform>("Glyphs").GetComponentsInChildren<Image>();
            Assert.Equal(4, glyphs.Length);
            Assert.Equal((1f, 0f), (glyphs[0].color.a, glyphs[3].color.a));

            // HUD components hide while locked; panels switch by name.
            var sticker = Find<RectTransform>("HpSticker");
            var shown = sticker.anchoredPosition.x;
            var hidden = hud.HideHUDComponents.Lock();
            Engine.Step(150);
            Assert.Equal(shown - 20f, sticker.anchoredPosition.x);
            hidden.Dispose();
            Engine.Step(150);
            Assert.Equal(shown, sticker.anchoredPosition.x);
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
            StartGame();
            var players = Players;

            // Liberated, then possessing a Mu: its name, icon and operation guide show.
            var turn = Set(new LocalizedOperationGuideItem(), "keyNameMode", LocalizedOperationGuideItem.LocalizedOperationGuideItemKeyNameMode.Custom,
                "keyNameCustom", new ReactiveLocalizedString("Guide/Arrows", "←→"), "description", new ReactiveLocalizedString("Guide/Turn", "Turn"));
            var info = Set(ScriptableObject.CreateInstance<PossessableInfoAsset>(), "displayName", new ReactiveLocalizedString("Possessable/Mu", "Mu"),
                "icon", NewSprite(), "guide", Set(new LocalizedOperationGuide(), "guideItems", new[] { turn }));
            var muObject = new GameObject("Mu");
            var renderer = muObject.AddComponent<SpriteRenderer>();
            renderer.material = new Material(Shader.Find("Sprites/Default"));
            var mu = Add<AmorphousMu>(muObject, "rigidbody2D", muObject.AddComponent<Rigidbody2D>(), "spriteRenderer", renderer,
                "_IsPossessableWithActable", true, "possessableInfo", info);
            Press(KeyCode.V);
            mu.Act();
            Engine.Step(90);
            Assert.Same(mu, players.CurrentPlayerSubject.CurrentBody);
            Assert.Equal("Mu", TextOf("InfoName"));
            Assert.Equal(Color.white, Find<Image>("InfoIcon").color);
            var guide = Find<TextMeshProUGUI>("GuideText");
            Assert.Equal(("←→ Turn     ", 1f), (guide.text, guide.color.a));

            // A tutorial area shows its message while the player stands in it.
            var area = new GameObject("TutorialArea");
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
            Assert.Equal(0f, Alpha("TutorialFade"));

            // The opening animation plays once per save, its canvas under the HUD camera.
            var canvases = new[] { "Opening", "Opening2" }.Select(n =>
            {
                var opening = new GameObject(n).AddComponent<JalneNix.UI.Instant.OpeningAnimation>();
                var canvas = Node(n + "Canvas", opening.transform);
                Set(opening, "OpeningCanvas", canvas);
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
