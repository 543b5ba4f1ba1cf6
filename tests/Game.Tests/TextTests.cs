/*
 * Tests localization, the UIOperation menu groups, text reveal and letter effects, and the two
 * ending scenes, mostly by building the needed objects directly instead of booting the game. The
 * constructor resets the engine. Dispose restores the Localizer instance, system language and
 * streaming assets path captured in the fields, and deletes the temporary streaming folder. The
 * localization tests point StreamingAssets at that folder through LocalizationRoot, then start a
 * LocalizationManager with a Japanese and an English entry. The in-game tests instead run
 * FreshGame and NewGame and drive the real message window and choice menu with key presses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Host;
using Ixrolor;
using Ixrolor.Dialog;
using JalneNix;
using JalneNix.Ixrolor;
using JalneNix.Localization;
using JalneNix.MainSystems.Save;
using JalneNix.TFCD;
using JalneNix.UI;
using JalneNix.UI.UIOperation;
using ORLL;
using ORLL.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;

namespace Game.Tests
{
    /// <summary>
    /// J36-J39: localization, the legacy UIOperation menus, text reveal and effects, the endings.
    /// </summary>
    public class TextTests : IDisposable
    {
        /// <summary>
        /// Ja is the shipped pack id. En is the id written into the test-only English pack, and
        /// SavingPath is the only key that pack holds.
        /// </summary>
        private const string Ja = GameScenes.JapanesePack;
        private const string En = "en-test-pack";
        private const string SavingPath = "UI/System/Progress_SavingMessage";

        /// <summary>
        /// Instance is written through reflection, both to clear it before a test and to put the
        /// earlier one back in Dispose.
        /// </summary>
        private static readonly PropertyInfo LocalizerInstance = typeof(Localizer).GetProperty(nameof(Localizer.Instance));
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// FreshEngine changes anything.
        /// </summary>
        private readonly Localizer previousLocalizer = Localizer.Instance;
        private readonly SystemLanguage previousLanguage = Application.systemLanguage;
        /// <summary>
        /// A unique folder per test instance. LocalizationRoot creates it, and Dispose deletes it
        /// only if it exists.
        /// </summary>
        private readonly string streaming = Path.Combine(Path.GetTempPath(), "TextTests-" + Guid.NewGuid().ToString("N"));
        private readonly string shipped = UnityEngine.Application.streamingAssetsPath;

        public TextTests()
        {
            TestUtil.FreshEngine();
            // This second dispose runs only if subsystems are still initialized after the reset.
            if (SubsystemManager.IsInitialized) SubsystemManager.DisposeSystems();
        }

        public void Dispose()
        {
            // Subsystems are disposed first, while the engine still holds them. The engine is
            // reset after the quit and the language are restored. The paths then point back at the
            // shipped StreamingAssets while keeping the current persistentDataPath.
            if (SubsystemManager.IsInitialized) SubsystemManager.DisposeSystems();
            LocalizerInstance.SetValue(null, previousLocalizer);
            Application.Quit();
            Application.systemLanguage = previousLanguage;
            Engine.Reset();
            Engine.SetPaths(Application.persistentDataPath, shipped);
            if (Directory.Exists(streaming)) Directory.Delete(streaming, true);
        }

        // ---- J36 localization ----

        /// <summary>
        /// A temp StreamingAssets with a copy of the shipped "ja" pack and a second pack "en"
        /// (only the saving message); the Localizer is cleared as at game start.
        /// </summary>
        private string LocalizationRoot()
        {
            var root = Path.Combine(streaming, "Localization");
            var ja = Path.Combine(shipped, "Localization", "ja");
            // Every ja file is copied under the same relative subfolder, so the copy resolves the
            // same units and keys as the shipped pack.
            foreach (var file in Directory.GetFiles(ja, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(root, "ja", Path.GetRelativePath(ja, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            Directory.CreateDirectory(Path.Combine(root, "en", "UI"));
            // The en descriptor carries En as its Guid. Its single unit, UI/System, has one key,
            // so every other en lookup has to fall back.
            File.WriteAllText(Path.Combine(root, "en", "pack.json"), "{\"DisplayName\":\"English\",\"Guid\":\"" + En + "\"}");
            File.WriteAllText(Path.Combine(root, "en", "UI", "System.json"), "{\"Progress_SavingMessage\":\"Saving...\"}");
            // Only streamingAssetsPath moves; persistent data stays in the folder FreshEngine
            // made.
            Engine.SetPaths(Application.persistentDataPath, streaming);
            LocalizerInstance.SetValue(null, null);
            return root;
        }

        private static void StartLocalizationManager()
        {
            // Each entry maps a system language to a pack id. DefaultPackGuid is used when the
            // system language has no entry, as French shows below.
            var manager = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            var ja = Set(new LocalizationPackEntry(), "language", SystemLanguage.Japanese);
            Set(ja, "packGuid", Ja);
            var en = Set(new LocalizationPackEntry(), "language", SystemLanguage.English);
            Set(en, "packGuid", En);
            Set(manager, "DefaultPackGuid", Ja);
            Set(manager, "PackEntries", new[] { ja, en });
            // RegisterSystem only adds the manager; InitializeSystems is what picks the pack, so
            // it has to come second.
            manager.RegisterSystem();
            SubsystemManager.InitializeSystems();
        }

        [Fact]
        public void J36_LocalizationManager_PicksSystemLanguagePack_TextsFollowSwitchPack()
        {
            LocalizationRoot();
            Application.systemLanguage = SystemLanguage.English;
            var saving = new LocalizedString(SavingPath);
            var missing = new LocalizedString("UI/System/NoSuchKey", "fallback");
            var reactive = new ReactiveLocalizedString(SavingPath);
            saving.Initialize(_ => { });
            // No Localizer exists yet, so a string initialized now is not prepared.
            Assert.False(saving.IsPrepared);

            StartLocalizationManager();

            // With no pack id saved in PlayerPrefs, English picks the en entry.
            Assert.Equal(En, Localizer.Instance.CurrentPack.Guid);
            var texts = new List<string>();
            // The callback gets the current text at once and again on each pack switch:
            // "Saving..." now, then the ja text after SwitchPack.
            saving.Initialize(texts.Add);
            missing.Initialize(_ => { });
            var reactiveTexts = new List<string>();
            reactive.Subscribe(reactiveTexts.Add);
            Localizer.Instance.SwitchPack(Localizer.Instance.Packs.Single(p => p.Guid == Ja));

            Assert.Equal(new[] { "Saving...", "セーブ中…" }, texts);
            Assert.Equal("セーブ中…", reactive.Value);
            Assert.Equal(new[] { "Saving...", "セーブ中…" }, reactiveTexts);
            Assert.Equal("fallback", missing.Text);
            // A disposed string stops listening, so switching back to en adds nothing and texts
            // keeps its two entries.
            saving.Dispose();
            Localizer.Instance.SwitchPack(Localizer.Instance.Packs.Single(p => p.Guid == En));
            Assert.Equal(2, texts.Count);
        }

        [Fact]
        public void LocalizationManager_SavedPackWins_UnknownLanguageGetsDefault()
        {
            LocalizationRoot();
            Application.systemLanguage = SystemLanguage.English;
            // A pack id saved in PlayerPrefs overrides the English mapping.
            PlayerPrefs.SetString(LocalizationManager.LocalizationPackGuidKey, Ja);
            StartLocalizationManager();
            Assert.Equal(Ja, Localizer.Instance.CurrentPack.Guid);

            // The second start is from scratch: subsystems disposed, Instance cleared and the
            // saved id removed. French has no entry, so the default Ja is picked.
            SubsystemManager.DisposeSystems();
            LocalizerInstance.SetValue(null, null);
            PlayerPrefs.DeleteKey(LocalizationManager.LocalizationPackGuidKey);
            Application.systemLanguage = SystemLanguage.French;
            StartLocalizationManager();
            Assert.Equal(Ja, Localizer.Instance.CurrentPack.Guid);
        }

        /// <summary>
        /// Current pack, then the fallback pack, then the caller's fallback; a missing unit counts as
        /// empty; an unknown pack id starts on the fallback pack.
        /// </summary>
        [Fact]
        public void Localizer_TextFallsBackFromCurrentPackToFallbackPackToDefault()
        {
            var root = LocalizationRoot();
            // Current pack en, fallback pack ja.
            Localizer.Initialize(root, En, Ja);
            var system = Localizer.Instance.RequestUnitHandleWithFallback("UI/System");
            var settings = Localizer.Instance.RequestUnitHandleWithFallback("UI/Settings");
            var none = Localizer.Instance.RequestUnitHandleWithFallback("UI/NoSuchUnit");

            // The UI/System key exists in en. UI/Settings exists only in ja, so its text comes
            // from the fallback. A key missing from both packs, or a unit in neither, gives the
            // caller's "x".
            Assert.Equal("Saving...", system.GetText("Progress_SavingMessage", "x"));
            Assert.Equal("ウィンドウ", settings.GetText("Graphics_FullScreenMode_Windowed", "x"));
            Assert.Equal("x", settings.GetText("NoSuchKey", "x"));
            Assert.Equal("x", none.GetText("Any", "x"));
            Assert.Equal("fb", new LocalizedString("UI/Settings/NoSuchKey", "fb").GetTextOneTime());
            system.Dispose();
            // A disposed handle throws instead of returning the default.
            Assert.Throws<ObjectDisposedException>(() => system.GetText("Progress_SavingMessage", "x"));

            // An unknown current id starts on the fallback pack. Packs still lists both folders,
            // en before ja.
            Localizer.Initialize(root, "no-such-pack", Ja);
            Assert.Equal(Ja, Localizer.Instance.CurrentPack.Guid);
            Assert.Equal(new[] { En, Ja }, Localizer.Instance.Packs.Select(p => p.Guid));
        }

        // ---- J37 legacy menus ----

        private static DynamicMenuItemButton MenuButton(string name, Transform parent)
        {
            // EventTrigger and Button sit on the item's own object, and a child Text is set as its
            // Caption field.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<EventTrigger>();
            go.AddComponent<Button>();
            var item = go.AddComponent<DynamicMenuItemButton>();
            var caption = new GameObject("Caption").AddComponent<Text>();
            caption.transform.SetParent(go.transform, false);
            Set(item, "Caption", caption);
            return item;
        }

        private static T Group<T>(string name, params string[] items) where T : MenuGroup
        {
            var go = new GameObject(name);
            var group = go.AddComponent<T>();
            // The items become children of the group's object and fill _ChildMenuNodes in the
            // order given.
            Set(group, "_ChildMenuNodes", items.Select(i => (DynamicMenuItem)MenuButton(i, go.transform)).ToArray());
            Set(group, "AutoSelectDefaultNode", true);
            return group;
        }

        /// <summary>
        /// An EventSystem with the standalone module and a standalone UIOperationManager with the
        /// colours the buttons' styling reads.
        /// </summary>
        private static void MenuSystem()
        {
            GameScenes.Events();
            var manager = new GameObject("UIOperationManager");
            // The object stays inactive while its fields are set, so they are in place when it
            // wakes on SetActive(true). The Assert.Same then shows that activation registered it
            // as Instance.
            manager.SetActive(false);
            var operation = manager.AddComponent<UIOperationManager>();
            Set(operation, "RegisterAsStandalone", true);
            operation.MonoColors = new[] { Color.black, Color.gray, Color.white, Color.red };
            operation.TintColors = new[] { Color.cyan };
            manager.SetActive(true);
            Assert.Same(operation, UIOperationManager.Instance);
        }

        /// <summary>
        /// Null when nothing is selected; the tests compare item names.
        /// </summary>
        private static string Selected => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name;

        /// <summary>
        /// In game, MainSystem's UIOperationManager drives the old message window's choice menu, a
        /// ProgrammableMenuGroup of four buttons: two choices show, Down then Submit picks the
        /// second, and closing pops and hides the group.
        /// </summary>
        [Fact]
        public void J37_ProgrammableMenuGroup_InGameChoiceBySubmitThenCloses()
        {
            FreshGame();
            NewGame();
            // The choice menu is read from the SmallWindowDialoguePlayer's Switch field.
            var choices = GameScenes.Get<ProgrammableMenuGroup>(MainSystem.Instance.EventScriptPlayer.EventPlayingEnvironment.SmallWindowDialoguePlayer, "Switch");
            var picked = new List<int>();
            // The callback records the chosen index and closes the group itself. With two
            // captions, items 2 and 3 stay hidden.
            choices.Open(i => { picked.Add(i); choices.Close(); }, "Yes", "No");
            // One frame lets the group become active and select its first item, Choice0.
            Engine.Step();
            Assert.Same(choices, UIOperationManager.Instance.ActiveMenuGroup);
            Assert.Equal("Choice0", Selected);
            Assert.Equal("No", ((DynamicMenuItemButton)choices.ChildMenuNodes[1]).Text);
            Assert.False(choices.ChildMenuNodes[2].gameObject.activeSelf);

            Press(KeyCode.DownArrow);
            Assert.Equal("Choice1", Selected);
            Press(KeyCode.Return);

            Assert.Equal(new[] { 1 }, picked);
            Assert.False(choices.gameObject.activeSelf);
            Assert.Null(UIOperationManager.Instance.ActiveMenuGroup);
            NoErrors();
        }

        /// <summary>
        /// Act2 cancels a group entered onto the tree (CanGoBackByCancelButton) back to its parent,
        /// which reselects the item it remembers (KeepSelectedOnDeactivate); an inactive group's
        /// new child cannot be selected.
        /// </summary>
        [Fact]
        public void MenuGroup_CancelReturnsToParent_KeepSelectedRestoresItem()
        {
            MenuSystem();
            var root = Group<MenuGroup>("Root", "A", "B");
            // Root is set to remember its selected item when it deactivates, so B comes back after
            // the cancel.
            Set(root, "KeepSelectedOnDeactivate", true);
            var sub = Group<MenuGroup>("Sub", "S0");
            Set(sub, "CanGoBackByCancelButton", true);
            var canceled = 0;
            // Counts the cancels, so the test can check that exactly one reaches sub.
            GameScenes.Get<UnityEngine.Events.UnityEvent>(sub, "OnCanceledEvent").AddListener(() => canceled++);
            Engine.Step();
            ((DynamicMenuItemButton)root.ChildMenuNodes[1]).onClick.AddListener(() => sub.Activate(true));
            // Submitting B activates sub with true. Root itself is activated with false.
            root.Activate(false);
            Engine.Step();
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.Equal("S0", Selected);
            // This button is added to root while sub is active. It is not interactable then, and
            // becomes interactable once root is active again.
            var late = MenuButton("Late", root.transform);
            root.AddChild(late);
            Assert.False(late.Target.interactable);

            // C is pressed for Act2.
            Press(KeyCode.C);

            Assert.Equal(1, canceled);
            Assert.Same(root, UIOperationManager.Instance.ActiveMenuGroup);
            Assert.False(sub.IsActive);
            Assert.Equal("B", Selected);
            Assert.True(late.Target.interactable);
        }

        // ---- J38 text ----

        /// <summary>
        /// Two character quads as the text mesh stream (6 vertices each), at x 0..1 and 2..3.
        /// </summary>
        private static VertexHelper TwoQuads()
        {
            var stream = new List<UIVertex>();
            // Each quad is two triangles in stream order. The x starts of 0 and 2 leave a one-unit
            // gap, so vertex i belongs to letter i / 6.
            foreach (var x in new[] { 0f, 2f })
            {
                foreach (var (dx, dy) in new[] { (0, 0), (0, 1), (1, 1), (1, 1), (1, 0), (0, 0) })
                {
                    stream.Add(new UIVertex { position = new Vector3(x + dx, dy, 0f) });
                }
            }

            var helper = new VertexHelper();
            helper.AddUIVertexTriangleStream(stream);
            return helper;
        }

        private static List<Vector3> Positions(VertexHelper helper)
        {
            var stream = new List<UIVertex>();
            helper.GetUIVertexStream(stream);
            return stream.Select(v => v.position).ToList();
        }

        /// <summary>
        /// A regular-window message "ab" carrying the given effect bit mask.
        /// </summary>
        private static DialogShowMessageCommand Message(int effects) => GameScenes.Set(new DialogShowMessageCommand(), "providerName", "JalneNixRegular",
            "settings", GameScenes.Set(new JalneNixRegularDialogShowMessageSettings(), "message", "ab", "textEffect", new TextEffectMask { Value = effects }));

        /// <summary>
        /// The regular message window's text effects: a message asking for Circle and Flip moves
        /// each letter by the window's settings (a circle of radius 2 a turn a second, a flip at
        /// half a turn a second, each letter 0.1 turn behind); the next, asking for none, leaves
        /// them.
        /// </summary>
        [Fact]
        public void J38_MessageWindowMovesItsLettersByTheEffectsItsMessageAsks()
        {
            FreshGame();
            NewGame();
            var message = Find<Text>("Message");
            var host = message.GetComponent<TextEffectHost>();
            // The script shows a message with Circle and Flip, then one with no effects, then
            // closes the dialog.
            JalneNixEventScriptPlayer.Instance.Play(new JalneNixEventPlayingOption(new EventScript
                { CommandList = List(Message(TextEffectMask.GetMask("Circle", "Flip")), Message(0), new DialogCloseCommand()) }));
            // Once the window text starts with "ab", the first message is showing and the host
            // holds its effects.
            StepUntil(() => message.text.StartsWith("ab"), 600);

            // The host is applied to a fresh two-letter mesh rather than the window's own, so the
            // expected positions can be computed from known vertices at the same unscaled time.
            var mesh = TwoQuads();
            var before = Positions(mesh);
            host.ModifyMesh(mesh);
            var after = Positions(mesh);
            var t = Time.unscaledTime;
            for (var i = 0; i < after.Count; i++)
            {
                // For letter c, Flip scales x about the letter's centre, 2c + 0.5, by cos(2π(0.5t
                // − 0.1c)), and Circle adds an offset of radius 2 at angle 2π(t − 0.1c). At t = 0,
                // letter 1 has scale cos(−0.2π) ≈ 0.809, so vertex x 3 goes to 2.5 + 0.5·0.809 ≈
                // 2.90. The angle −0.2π then adds (1.62, −1.18).
                var c = i / 6;
                var scale = Mathf.Cos(2f * Mathf.PI * (t * 0.5f - c * 0.1f));
                var angle = 2f * Mathf.PI * (t - c * 0.1f);
                var centerX = 2f * c + 0.5f;
                var expected = new Vector3(centerX + (before[i].x - centerX) * scale, before[i].y, 0f)
                               + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 2f;
                Assert.True((after[i] - expected).magnitude < 1e-4f, $"vertex {i}: {after[i]} != {expected}");
            }

            // X is pressed to move past the first message; a few frames later the effect-free
            // second message is up.
            Engine.Step(40);
            Press(KeyCode.X);
            Engine.Step(5);
            mesh = TwoQuads();
            host.ModifyMesh(mesh);
            // With no mask bits set, the host leaves every vertex where it came in.
            Assert.Equal(before, Positions(mesh));
            NoErrors();
        }

        /// <summary>
        /// The title's focused entry shuffles in its description: the new game's, then a save
        /// slot's, whose entry is cloned from the title's template with its focus call.
        /// </summary>
        [Fact]
        public void TitleShufflesInTheFocusedEntrysDescription()
        {
            FreshGame();
            // One auto slot gives the title a second entry below New Game.
            var saving = SaveUnitIO.SaveAsync(SaveUnit.CreateNewSaveUnit(), SaveUnitIO.GetAutoSaveSlot());
            StepUntil(() => saving.Status != UniTaskStatus.Pending);
            GameScenes.Boot();
            StepUntil(() => Skeu.SkeuManager.Instance && Skeu.SkeuManager.Instance.FocusedMenuItem != null);
            var description = Find<Text>("Description");
            // The description arrives through a shuffle, so this waits up to 60 frames for the
            // full New Game text.
            StepUntil(() => description.text == "新しくゲームを始めます", 60);

            Press(KeyCode.DownArrow);
            Engine.Step(5);
            // Five frames into the change, the description is partly faded.
            Assert.True(description.color.a < 1f);
            StepUntil(() => description.text == "この記録から再開します" && description.color.a == 1f, 60);
        }

        /// <summary>
        /// A message revealed as the dialog windows do it (Hidden layout keeps the rest as clear
        /// text), and a shuffled label.
        /// </summary>
        [Fact]
        public void RichTextScrollerReveal_UITextShuffle()
        {
            // Update advances by characters, not counting tags. 1 shows a, a total of 2.5 shows ab
            // (the half is kept), and 3.5 passes the end of abc, which completes it. Hidden puts
            // the rest in a fully transparent colour tag, so the line keeps its layout.
            var scroller = new RichTextScroller("<b>ab</b>c", TextScrollerLayoutingType.Hidden);
            Assert.Equal("<b>a</b><color=#00000000>bc</color>", scroller.Update(1f));
            Assert.Equal("<b>ab</b><color=#00000000>c</color>", scroller.Update(1.5f));
            Assert.False(scroller.IsCompleted);
            Assert.Equal("<b>ab</b>c<color=#00000000></color>", scroller.Update(1f));
            Assert.True(scroller.IsCompleted);

            var label = new GameObject("Label");
            // The label is set up inactive, so target is in place when it wakes.
            label.SetActive(false);
            var text = label.AddComponent<Text>();
            text.text = "Old";
            var shuffle = label.AddComponent<UITextShuffle>();
            Set(shuffle, "target", text);
            label.SetActive(true);
            shuffle.SetText("Hello").Forget();
            // After 12 frames the old text is faded out but not yet replaced. Five more frames
            // show the new text fully opaque, three characters long and starting with He. Ten more
            // finish it.
            Engine.Step(12);
            Assert.True(text.color.a < 0.01f);
            Assert.Equal("Old", text.text);
            Engine.Step(5);
            Assert.Equal(1f, text.color.a);
            Assert.StartsWith("He", text.text);
            Assert.Equal(3, text.text.Length);
            Engine.Step(10);
            Assert.Equal("Hello", text.text);
        }

        /// <summary>
        /// Same-name tags close from the inside; tags with a value keep it; the None layout adds no
        /// hidden remainder; Complete shows the markup as written.
        /// </summary>
        [Fact]
        public void RichTextScroller_BalancesPartialMarkup()
        {
            var scroller = new RichTextScroller("<color=red>a<color=blue>bc</color>d</color>e", TextScrollerLayoutingType.None);
            // At position 1 the open red tag is closed. At 2 both tags are closed, innermost
            // first. At 4 the inner tag has closed itself and d sits inside red. Complete then
            // moves Position to 5, the count of a, b, c, d and e.
            Assert.Equal("<color=red>a</color>", scroller.Update(1f));
            Assert.Equal("<color=red>a<color=blue>b</color></color>", scroller.Update(1f));
            Assert.Equal("<color=red>a<color=blue>bc</color>d</color>", scroller.Update(2f));
            scroller.Complete();
            Assert.True(scroller.IsCompleted);
            Assert.Equal("<color=red>a<color=blue>bc</color>d</color>e", scroller.Scrolled);
            Assert.Equal(5f, scroller.Position);
        }

        /// <summary>
        /// Mask bits follow the registration order (Circle 0, Shake 1, Flip 2); Shake moves each
        /// quad as a whole within its amplitude; wrong settings change nothing.
        /// </summary>
        [Fact]
        public void TextEffectMask_SelectsEffectsByBit()
        {
            Assert.Equal(new[] { "Circle", "Shake", "Flip" }, TextEffectMask.EffectNames.ToArray());
            // Circle gives 1 and Flip gives 4, so the mask is 0b101. Unknown names are ignored,
            // and no names give 0.
            Assert.Equal(0b101, TextEffectMask.GetMask("Circle", "Flip", "NoSuchEffect"));
            Assert.Equal(0, TextEffectMask.GetMask());
            Assert.Throws<ArgumentNullException>(() => TextEffectMask.GetMask(null));

            var before = Positions(TwoQuads());
            var shakeSettings = new GameObject("Shake").AddComponent<TextEffectShakeSettings>();
            // EffectDictionary is keyed by the settings type that an effect reads.
            var shake = TextEffectMask.EffectDictionary[typeof(TextEffectShakeSettings)];
            var stream = new List<UIVertex>();
            TwoQuads().GetUIVertexStream(stream);
            shake.DoEffect(shakeSettings, stream);
            for (var i = 0; i < stream.Count; i++)
            {
                var offset = stream[i].position - before[i];
                // Every vertex of a quad moves by the same offset as the quad's first vertex,
                // index i / 6 * 6.
                Assert.Equal(stream[i / 6 * 6].position - before[i / 6 * 6], offset);
                Assert.True(Mathf.Abs(offset.x) <= 1f && Mathf.Abs(offset.y) <= 1f);
            }

            var moved = stream.Select(v => v.position).ToList();
            // Circle settings given to Shake leave the stream as it was and log a mismatch
            // warning.
            shake.DoEffect(shakeSettings.gameObject.AddComponent<TextEffectCircleSettings>(), stream);
            Assert.Equal(moved, stream.Select(v => v.position).ToList());
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Warning && m.Message.Contains("TSettings mismatch"));
        }

        // ---- J39 endings ----

        /// <summary>
        /// The Digigame ending ignores Act1 for its first 5 s, then fades in (2 s) and loads Title;
        /// TFCDMoveToEnding loads TFCD_Ending, whose GoTitle fades and loads Title.
        /// </summary>
        [Fact]
        public void J39_DigigameAndTFCDEnding_ReturnToTitle()
        {
            // Title is a bare object, since only its scene name is checked. Each other scene is
            // built inactive, given its fields, then activated, so its components wake with the
            // fields set.
            SceneRegistry.Register("Title", () => new GameObject("TitleRoot"));
            SceneRegistry.Register("Digigame", () =>
            {
                var go = new GameObject("Digigame");
                go.SetActive(false);
                Set(go.AddComponent<Digigame>(), "fadeCover", GameScenes.Fade(new GameObject("Cover")));
                Set(go.GetComponent<Digigame>(), "nextAction",
                    InputActionReference.Create(new InputAction("Next", InputActionType.Button, "<Keyboard>/x")));
                go.SetActive(true);
            });
            // Set when TFCD_Ending loads, so the test can call the ending's buttons.
            TFCDEnding ending = null;
            SceneRegistry.Register("TFCD_Ending", () =>
            {
                var go = new GameObject("Ending");
                go.SetActive(false);
                var fade = go.AddComponent<JalneNix.EventSystem.Fade>();
                Set(fade, "Target", new Graphic[] { go.AddComponent<Image>() });
                ending = Set(go.AddComponent<TFCDEnding>(), "Fade", fade);
                go.SetActive(true);
            });

            // The first X comes about 60 frames in, inside the ignored window, so the scene stays.
            // The second comes after some 360 frames and starts the fade. Title is active only
            // after 130 frames more, not after 100.
            SceneManager.LoadScene("Digigame");
            Engine.Step(60);
            Press(KeyCode.X);
            Engine.Step(60);
            Assert.Equal("Digigame", SceneManager.GetActiveScene().name);
            Engine.Step(240);
            Press(KeyCode.X);
            Engine.Step(100);
            Assert.Equal("Digigame", SceneManager.GetActiveScene().name);
            Engine.Step(30);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);

            // Outside a game, MoveToEnding loads TFCD_Ending within two frames.
            new GameObject("Goal").AddComponent<TFCDMoveToEnding>().MoveToEnding();
            Engine.Step(2);
            Assert.Equal("TFCD_Ending", SceneManager.GetActiveScene().name);
            // GoTitle twice and Tweet during the fade must start no second load and open no URL.
            // Forty frames later, Title is the only scene loaded.
            ending.GoTitle();
            ending.GoTitle();
            ending.Tweet();
            Engine.Step(20);
            Assert.Equal("TFCD_Ending", SceneManager.GetActiveScene().name);
            Engine.Step(20);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Assert.DoesNotContain(Engine.LogMessages, m => m.Message.StartsWith("OpenURL"));
            Assert.Equal(1, SceneManager.sceneCount);
        }

        /// <summary>
        /// In game, TFCDMoveToEnding first unloads MainSystem (subsystems disposed, Instance gone,
        /// object destroyed) and then loads the ending scene.
        /// </summary>
        [Fact]
        public void TFCDMoveToEnding_InGame_UnloadsMainSystemFirst()
        {
            // Register returns the MainSystem prefab. The BeforeSplashScreen hooks then run as at
            // boot.
            var prefab = GameScenes.Register();
            GameScenes.RunHooks(RuntimeInitializeLoadType.BeforeSplashScreen);
            SceneRegistry.Register("TFCD_Ending", () => new GameObject("Ending"));
            // As SaveUnitLoading starts a new game, without its save to a slot.
            var main = UnityEngine.Object.Instantiate(prefab).GetComponent<MainSystem>();
            Engine.Step();
            // Initialize with a new unit brings MainSystem up without any save slot.
            main.Initialize(SaveUnit.CreateNewSaveUnit()).Forget();
            StepUntil(() => main.Status.Value == MainSystemStatus.Initialized);
            // The waiting panel hides (0.5 s) before Initialize lets go of the save lock.
            Engine.Step(60);

            var goal = new GameObject("Goal").AddComponent<TFCDMoveToEnding>();
            var unloaded = false;
            Action move = null;
            // Called late in a frame, as from the goal's event; MainSystem is destroyed at its end.
            move = () =>
            {
                // move removes itself first, so it runs in a single frame. It reads the state
                // right after MoveToEnding in that same frame, which shows the unload is done
                // before the scene load.
                Engine.PostLateUpdate -= move;
                goal.MoveToEnding();
                unloaded = !SubsystemManager.IsInitialized && !MainSystem.Instance;
            };
            Engine.PostLateUpdate += move;
            Engine.Step(2);
            Assert.True(unloaded);
            Assert.False(main);
            Assert.Equal("TFCD_Ending", SceneManager.GetActiveScene().name);
            // Thrown leaves out exceptions from the teardown Updates and OnDestroys, so any other
            // exception fails the test.
            Assert.Empty(Thrown);
        }
    }
}
