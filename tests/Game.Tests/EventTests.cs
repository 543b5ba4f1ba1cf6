/*
 * Builds event scripts in code, both newer EventScriptAsset command lists and older
 * JalneNix.EventSystem command lists, and plays them inside a new game. Each script is started
 * either by pressing X at an actable placed on the player's spot or by calling a script player
 * directly. The tests then step the engine and check dialog windows, menus, the operation lock,
 * Time.timeScale, scenario state, variable stores, items, HP and the written save. Every test
 * calls NewGame first; FreshGame and EndGame wrap each test through the constructor and Dispose.
 */
using System;
using System.Linq;
using Ixrolor;
using Ixrolor.Dialog;
using JalneNix;
using JalneNix.Ixrolor;
using JalneNix.Operation;
using JalneNix.UI;
using JalneNix.MainSystems.Save;
using Skeu;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using Old = JalneNix.EventSystem;
using OldCommands = JalneNix.EventSystem.Commands;

namespace Game.Tests
{
    /// <summary>
    /// J27-J30: events played in a new game the host starts.
    /// </summary>
    public class EventTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this constructor runs FreshGame before
        /// every test and Dispose runs EndGame after it.
        /// </summary>
        public EventTests() => FreshGame();

        public void Dispose() => EndGame();


        /// <summary>
        /// Commands are appended to Script.CommandList in argument order. The returned instance is
        /// later passed to GetStore to read that script's event variables, both live and from a
        /// loaded save.
        /// </summary>
        private static EventScriptAsset Asset(string name, params EventCommand[] commands)
        {
            var asset = ScriptableObject.CreateInstance<EventScriptAsset>();
            asset.name = name;
            foreach (var command in commands) asset.Script.CommandList.Add(command);
            return asset;
        }

        /// <summary>
        /// An actable on the player's spot: a trigger on the Actable layer.
        /// </summary>
        private static T PlaceActable<T>(string name) where T : Component
        {
            // Placing it at Yokaze's position lets the next X press act on it without moving the
            // player.
            var go = new GameObject(name);
            go.layer = LayerMask.NameToLayer("Actable");
            go.transform.position = Players.Yokaze.transform.position;
            go.AddComponent<CircleCollider2D>().isTrigger = true;
            var actable = go.AddComponent<T>();
            ((IActable)actable).ActionInfo.Verb = "Talk";
            return actable;
        }

        /// <summary>
        /// The provider name picks the dialog window. JalneNixRegular, CutSubtitles and SimpleText
        /// are used below, while the unknown "Nowhere" makes the play fail in the last test.
        /// </summary>
        private static DialogShowMessageCommand Message(string provider, string text) =>
            Set(Set(new DialogShowMessageCommand(), "providerName", provider), "settings",
                Set(new JalneNixRegularDialogShowMessageSettings(), "message", text));

        /// <summary>
        /// A branch that stores true in the temporary variable key (an absent incremental flag's default).
        /// </summary>
        private static DialogMenuBifurcation Choice(string labelPath, string key) =>
            Set(Set(new DialogMenuBifurcation(), "label", new ORLL.Unity.LocalizedString(labelPath)), "commandList",
                List(Set(Set(Set(new GetIncrementalGameContextFlag(), "targetKey", "none"), "defaultValue", true),
                    "target", Variable(VariableScope.Temporary, key))));

        /// <summary>
        /// Waits until the text is fully shown, its cursor hidden until then and shown past the
        /// cursor delay, then presses the act key.
        /// </summary>
        private static void ReadAndAdvance(Text text, string expected, GameObject cursor)
        {
            // The regular window keeps the (empty) hidden rest of the scroller in a clear colour tag.
            StepUntil(() => text.text.StartsWith(expected) || cursor.activeSelf, 600);
            // StepUntil also stops once the cursor is active, so a cursor that appears too early
            // reaches this assert and fails here rather than using up all 600 steps.
            Assert.False(cursor.activeSelf);
            Engine.Step(40);
            Assert.True(cursor.activeSelf);
            // X is the act key that moves the dialog on to the next command.
            Press(KeyCode.X);
        }

        /// <summary>
        /// Old commands are created as ScriptableObject instances, unlike the new commands, which
        /// are built with new. The fields are passed as name and value pairs.
        /// </summary>
        private static T Command<T>(params object[] fields) where T : Old.EventCommand =>
            Set(ScriptableObject.CreateInstance<T>(), fields);

        /// <summary>
        /// Commands go into the list in argument order, which is the order the old player runs
        /// them.
        /// </summary>
        private static Old.EventCommandList OldList(params Old.EventCommand[] commands)
        {
            var list = new Old.EventCommandList();
            foreach (var command in commands) list.Add(command);
            return list;
        }

        [Fact]
        public void J27_ActedFieldEventPlaysItsScriptLockedAndFrozenAndKeepsTheEventVariableInTheSave()
        {
            // The asset moves the scenario to MS-A-c1-p0005 and then branches on the scenario
            // state. The asserts expect chapter 1, phase 5 and a true "reached", so the p0003
            // branch runs and the p0009 branch, which would move to chapter 2, does not.
            NewGame();
            var asset = Asset("Event0001",
                Set(new ShowLetterBoxCommand(), "transition", Old.Letterbox.LetterboxTransition.Fade, "duration", 0.2f),
                Set(new SetScenarioStateCommand(), "targetState", "MS-A-c1-p0005"),
                Set(new IfScenarioStateCommand(), "bifurcations", new[]
                {
                    Set(Set(new IfScenarioStateBifurcation(), "label", "MS-A-c1-p0003"), "commandList", List(
                        Set(Set(new GetScenarioStateCommand(), "targetPhase", "MS-A-c1-p0005"), "destination",
                            Variable(VariableScope.Event, "reached")))),
                    Set(Set(new IfScenarioStateBifurcation(), "label", "MS-A-c1-p0009"), "commandList", List(
                        Set(new SetScenarioStateCommand(), "targetState", "MS-A-c2-p0000"))),
                }),
                Set(new WaitCommand(), "seconds", 1f),
                Set(Set(new SetIncrementalGameContextFlag(), "targetKey", "talked"), "value",
                    Variable(VariableScope.Constant, null, true)),
                new SaveCommand());
            var fieldEvent = PlaceActable<IxrolorFieldEvent>("FieldEvent");
            Set(Set(fieldEvent, "serializedAsset", asset), "initializeOnStart", true);
            Engine.Step(3);

            // The press acts on the field event, and the play starts within that press: the
            // context, the lock and the frozen time are all checked before any further step.
            Press(KeyCode.X);
            var locker = Players.CurrentPlayerSubject.PlayerOperationLocker;
            Assert.NotNull(JalneNixEventScriptPlayer.Instance.CurrentContext);
            Assert.True(locker.IsLocked);
            Assert.Equal(0f, Time.timeScale);
            Engine.Step(20);
            // Twenty steps are enough for the 0.2 s letterbox fade to reach full alpha, even
            // though timeScale is 0 here.
            Assert.Equal(1f, Find<Image>("LetterboxBar").color.a);
            // The save queue spaces writes by the saves of the last 30 s (earlier tests count too).
            StepUntil(() => JalneNixEventScriptPlayer.Instance.CurrentContext == null);
            // One more step after the context clears, before the unlock and timeScale checks.
            Engine.Step();

            Assert.False(locker.IsLocked);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(5, Saves.GameContext.ScenarioStates.MainScenario.Phase);
            Assert.Equal(1, Saves.GameContext.ScenarioStates.MainScenario.Chapter);
            // The incremental flag written by SetIncrementalGameContextFlag is visible in the live
            // save before any reload.
            Assert.True(Saves.Current.IncrementalGameContext.BoolVariables["talked"]);
            // Slots are reread from disk and the newest by SavedTimeUtc is loaded, because saves
            // written by earlier tests stay in the slot list.
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            var loading = SaveUnitIO.LoadAsync(SaveUnitIO.GetExistingSlots().OrderByDescending(s => s.Header.SavedTimeUtc).First());
            StepUntil(() => loading.GetAwaiter().IsCompleted);
            var loaded = loading.GetAwaiter().GetResult();
            // Event-scope variables such as "reached" are kept per asset in s_ScriptVariables and
            // come back from the loaded save.
            var variables = loaded.GameContext.s_ScriptVariables.GetStore(asset);
            Assert.True(variables.GetValue<bool>("reached"));
            Assert.False(variables.GetValue<bool>("!__alreadyPlayed"));
            Assert.True(loaded.IncrementalGameContext.BoolVariables["talked"]);
            Assert.Equal(5, loaded.GameContext.ScenarioStates.MainScenario.Phase);
        }

        [Fact]
        public void J28_MessagesAdvanceOnTheActKeyAndTheChosenMenuBranchRuns()
        {
            NewGame();
            // Each window is found by the name of its Text object.
            var (message, subtitle, simple) = (Find<Text>("Message"), Find<Text>("Subtitle"), Find<Text>("SimpleText"));
            // The regular window's cursor is a sibling of the message Text, found through its
            // parent, while the subtitle and simple-text icons are children of their Text objects.
            var (cursor, subtitleIcon, simpleIcon) = (message.transform.parent.Find("Cursor").gameObject,
                subtitle.transform.Find("Icon").gameObject, simple.transform.Find("Icon").gameObject);
            var asset = Asset("Dialog",
                Message("JalneNixRegular", "Hello there"),
                Set(Message("JalneNixRegular", "Unset"), "settings", Set(new JalneNixRegularDialogShowMessageSettings(), "message", "Unset",
                    "localizedMessage", new ORLL.Unity.LocalizedString("", ""))),
                Set(new DialogShowMenuCommand(), "bifurcations", new[] { Choice("Action/Default/Pick", "pick"), Choice("Action/Default/Possess", "possess") }),
                new DialogCloseCommand(),
                Message("CutSubtitles", "Subtitle"),
                Message("SimpleText", "Plain"),
                new DialogCloseCommand());
            var player = JalneNixEventScriptPlayer.Instance;
            player.Play(new JalneNixEventPlayingOption(asset));
            var context = player.CurrentContext;

            ReadAndAdvance(message, "Hello there", cursor);
            ReadAndAdvance(message, "Unset", cursor);
            // The menu is ready once Skeu has a focused item; the labels come from the localized
            // paths in bifurcation order.
            StepUntil(() => SkeuManager.Instance.FocusedMenuItem != null, 120);
            var labels = SkeuManager.Instance.ActiveMenuGroup.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Equal(new[] { "拾う", "憑依する" }, labels);
            // Down moves the focus from the first choice to the second, and Return picks it, so
            // only the "possess" branch runs and only it writes its temporary key.
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            ReadAndAdvance(subtitle, "Subtitle", subtitleIcon);
            ReadAndAdvance(simple, "Plain", simpleIcon);
            StepUntil(() => player.CurrentContext == null, 120);

            Assert.True(context.TemporaryVariables.GetValue<bool>("possess"));
            Assert.False(context.TemporaryVariables.HasKey("pick"));
            // After the last DialogCloseCommand the simple-text window has faded out to alpha 0.
            Assert.Equal(0f, simple.color.a);
            Assert.DoesNotContain(Engine.LogMessages, m => m.Type == LogType.Exception);
        }

        [Fact]
        public void AMenuOpenedByTheChosenBranchTakesTheNextChoice()
        {
            NewGame();
            // The outer menu has one choice, and that choice's command list opens the inner
            // two-choice menu.
            var inner = Set(new DialogShowMenuCommand(), "bifurcations", new[] { Choice("Action/Default/Pick", "pick"), Choice("Action/Default/Possess", "possess") });
            var outer = Set(Set(new DialogMenuBifurcation(), "label", new ORLL.Unity.LocalizedString("Action/Default/Pick")), "commandList", List(inner));
            var player = JalneNixEventScriptPlayer.Instance;
            player.Play(new JalneNixEventPlayingOption(Asset("Menus", Set(new DialogShowMenuCommand(), "bifurcations", new[] { outer }), new DialogCloseCommand())));
            var context = player.CurrentContext;

            StepUntil(() => SkeuManager.Instance.FocusedMenuItem != null, 120);
            // Return takes the outer choice; the second wait then holds until the inner menu has
            // focus, so Down and Return go to the inner menu.
            Press(KeyCode.Return);
            StepUntil(() => SkeuManager.Instance.FocusedMenuItem != null, 120);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            StepUntil(() => player.CurrentContext == null, 120);
            Assert.True(context.TemporaryVariables.GetValue<bool>("possess"));
        }

        [Fact]
        public void J29_ActedFieldEventRunsTheOldCommandsInOrder()
        {
            NewGame();
            var (message, bar, fade) = (Find<Text>("OldMessage"), Find<Image>("LetterboxBar"), Find<Image>("OldFade"));
            // The condition reads the event variable "door", which the script sets to true before
            // the IfVariableBool command that tests it.
            var doorIsOpen = Set(new Old.ConditionList(), "Operator", Old.ConditionList.ConditionOperator.And);
            doorIsOpen.Add(Set(new Old.Condition(), "ConditionType", Old.ConditionType.EventVariable, "VariableKey", "door"));
            var script = Set(new Old.EventScript(), "_Commands", OldList(
                Command<OldCommands.ShowLetterbox>("Transition", Old.Letterbox.LetterboxTransition.Fade, "Duration", 0.2f),
                Command<OldCommands.StartMessaging>(),
                Command<OldCommands.ShowMessage>("_Speaker", "Guard", "_Message", "Hello"),
                Command<OldCommands.ShowSwitch>("_Choices", new[] { "Stay", "Go" },
                    "_Bifurcations", new System.Collections.Generic.List<Old.EventCommandList> { OldList(SetGlobal("go", false)), OldList(SetGlobal("go", true)) }),
                Command<OldCommands.EndMessaging>(),
                Command<OldCommands.SetVariableBool>("TargetKey", "door", "Value", true, "VariableType", VariableType.EventVariable),
                Command<OldCommands.Save>(),
                Command<OldCommands.IfVariableBool>("Conditions", doorIsOpen,
                    "IsTrue", OldList(Command<OldCommands.HP>("ValueToAdd", -2)),
                    "IsFalse", OldList(Command<OldCommands.HP>("ValueToAdd", -5))),
                Command<OldCommands.HUDVisibility>("HideAll", true),
                Command<OldCommands.Fade>("Duration", 0.2f),
                Command<OldCommands.Wait>("Duration", 0.5f),
                Command<OldCommands.Fade>("In", false, "Duration", 0.2f),
                Command<OldCommands.ShowLetterbox>("Hide", true, "Duration", 0.2f)));
            var fieldEvent = PlaceActable<Old.FieldEvent>("OldEvent");
            Set(fieldEvent, "LoadingType", Old.FieldEvent.EventScriptLoadingType.Inline, "InlineScript", script,
                "InitializeOnStart", true);
            var hp = Saves.GameContext.s_PlayerInfo.PlayerHP;
            Engine.Step(3);
            // Before the act, the old message window's cursor is inactive.
            Assert.False(message.transform.parent.Find("OldCursor").gameObject.activeSelf);

            Press(KeyCode.X);
            var player = MainSystem.Instance.EventScriptPlayer;
            Assert.True(player.IsRunning);
            Assert.True(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            StepUntil(() => message.text.StartsWith("Hello"), 120);
            Assert.Equal(1f, bar.color.a);
            Engine.Step(5);
            Press(KeyCode.X);
            // The wait holds until the first choice button shows "Stay". Down and Return then pick
            // "Go", whose bifurcation sets the global "go" to true, as the assert at 559 checks.
            StepUntil(() => Find<JalneNix.UI.UIOperation.DynamicMenuItemButton>("Choice0").Text == "Stay", 120);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            // The fade reaches alpha 1 while the game is frozen, with timeScale at 0.
            StepUntil(() => fade.color.a == 1f, 120);
            Assert.Equal(0f, Time.timeScale);
            StepUntil(() => !player.IsRunning, 120);
            Engine.Step(2);

            // "door" is true by the time IfVariableBool runs, so its IsTrue branch adds -2 to HP
            // and the -5 branch is skipped.
            Assert.Equal(hp - 2, Saves.GameContext.s_PlayerInfo.PlayerHP);
            Assert.True(fieldEvent.GetEventVariableBool("door"));
            Assert.True(Saves.GameContext.GetBool("go"));
            Assert.False(message.transform.parent.Find("Frame").gameObject.activeSelf);
            // Playing the event once clears its first-time flag in the game context.
            Assert.False(fieldEvent.IsFirstTimeInGameContext);
            // The later Fade with In false and the hidden letterbox both bring their images back
            // to alpha 0.
            Assert.Equal(0f, fade.color.a);
            Assert.Equal(0f, bar.color.a);
            Assert.False(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// With targetKey "none" and defaultValue true, the command writes true into the target
        /// variable of the given scope.
        /// </summary>
        private static GetIncrementalGameContextFlag SetTrue(VariableScope scope, string key) =>
            Set(Set(Set(new GetIncrementalGameContextFlag(), "targetKey", "none"), "defaultValue", true), "target", Variable(scope, key));

        [Fact]
        public void J30_ActedFieldShinenPlaysIntroShinenAndOutro()
        {
            NewGame();
            // The intro writes the temporary "seeShinen" and the outro writes the event variable
            // "outro" into its own store.
            var outro = Asset("Outro", SetTrue(VariableScope.Event, "outro"));
            var fieldShinen = PlaceActable<FieldShinen>("FieldShinen");
            Set(fieldShinen, "shinenId", "S01", "introEvent", Asset("Intro", SetTrue(VariableScope.Temporary, "seeShinen")), "outroEvent", outro);
            Engine.Step(3);

            Press(KeyCode.X);
            var locker = Players.CurrentPlayerSubject.PlayerOperationLocker;
            // The host's shinen S01 speaks in the regular window while the game is frozen.
            var message = Find<Text>("Message");
            ReadAndAdvance(message, "……遠い日の記憶。", message.transform.parent.Find("Cursor").gameObject);
            Assert.Equal(0f, Time.timeScale);
            // The wait ends only when the outro script has written "outro", which shows the outro
            // ran after the intro and the shinen message.
            StepUntil(() => Saves.GameContext.s_ScriptVariables.GetStore(outro).HasKey("outro"), 600);
            Engine.Step(2);

            Assert.False(locker.IsLocked);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// Writes a global-variable bool, which the tests read back through
        /// Saves.GameContext.GetBool.
        /// </summary>
        private static OldCommands.SetVariableBool SetGlobal(string key, bool value) =>
            Command<OldCommands.SetVariableBool>("TargetKey", key, "Value", value, "VariableType", VariableType.GlobalVariable);

        private static Old.ConditionList Conditions(Old.ConditionList.ConditionOperator op,
            params (string Key, bool DefaultValue, bool IsTrue)[] conditions)
        {
            // Each tuple becomes one GlobalVariable condition with its key, its default for an
            // absent key and the value it must equal (IsTrue); op joins them.
            var list = Set(new Old.ConditionList(), "Operator", op);
            foreach (var c in conditions)
            {
                list.Add(Set(new Old.Condition(), "ConditionType", Old.ConditionType.GlobalVariable,
                    "VariableKey", c.Key, "DefaultValue", c.DefaultValue, "IsTrue", c.IsTrue));
            }
            return list;
        }

        /// <summary>
        /// An old branch command whose true branch stores key = true and false branch key = false.
        /// </summary>
        private static T Branch<T>(string key, params object[] fields) where T : Old.EventCommand =>
            Set(Command<T>(fields), "IsTrue", OldList(SetGlobal(key, true)), "IsFalse", OldList(SetGlobal(key, false)));

        [Fact]
        public void OldBranchesFollowConditionsAndItemsAndConsumeItemTakesOne()
        {
            NewGame();
            // Only g1 exists; g2 and g3 stay absent, so their conditions use the tuple defaults.
            Saves.GameContext.SetBool("g1", true);
            // An ItemGroup of 2 ItemBase is put in the pouch; the IfHasItem and ConsumeItem
            // commands below find it under the name "Base".
            var items = new JalneNix.ItemSystem.ItemGroup(new JalneNix.ItemSystem.Items.ItemBase(), 2);
            Saves.GameContext.s_ItemPouch.InternalItemList.Add(items);
            const Old.ConditionList.ConditionOperator and = Old.ConditionList.ConditionOperator.And;
            const Old.ConditionList.ConditionOperator or = Old.ConditionList.ConditionOperator.Or;
            var script = Set(new Old.EventScript(), "_Commands", OldList(
                // g1 is true and absent g2 takes its default.
                Branch<OldCommands.IfVariableBool>("and", "Conditions", Conditions(and, ("g1", false, true), ("g2", true, true))),
                Branch<OldCommands.IfVariableBool>("andFails", "Conditions", Conditions(and, ("g1", false, true), ("g2", false, true))),
                // IsTrue false expects false: neither holds.
                Branch<OldCommands.IfVariableBool>("or", "Conditions", Conditions(or, ("g1", false, false), ("g3", false, true))),
                Branch<OldCommands.IfHasItem>("hasTwo", "ItemName", "Base", "Required", 2),
                Branch<OldCommands.IfHasItem>("hasThree", "ItemName", "Base", "Required", 3),
                Branch<OldCommands.IfHasItem>("lacksThree", "ItemName", "Base", "Required", 3, "Invert", true),
                Branch<OldCommands.IfHasItem>("hasNone", "ItemName", "Other", "Required", 0),
                Command<OldCommands.ConsumeItem>("ItemName", "Base")));
            var player = MainSystem.Instance.EventScriptPlayer;

            // The second Play on the running player returns false and does not start the script
            // again.
            Assert.True(player.Play(script, new Old.EventExecutionContext()));
            Assert.False(player.Play(script, new Old.EventExecutionContext()));
            StepUntil(() => !player.IsRunning, 120);

            var context = Saves.GameContext;
            // GetBool defaults to true here, so each false shows a write. "and": g1 true, g2
            // default true, giving true. "andFails": g2 default false, giving false. "or": g1 true
            // but must be false, and g3 default false but must be true, giving false. Two items
            // meet Required 2 but not 3; Invert turns the failed 3 into true; the absent "Other"
            // with Required 0 still fails.
            Assert.Equal(new[] { true, false, false, true, false, true, false },
                new[] { "and", "andFails", "or", "hasTwo", "hasThree", "lacksThree", "hasNone" }.Select(k => context.GetBool(k, true)));
            // ConsumeItem takes one item from the group, so the count goes from 2 to 1.
            Assert.Equal(1, items.Count);
        }

        [Fact]
        public void OldIfFirstTimeTakesTheOtherBranchOnTheNextAct()
        {
            NewGame();
            var script = Set(new Old.EventScript(), "_Commands", OldList(
                Set(Command<OldCommands.IfFirstTime>(),
                    "IsFirstTime", OldList(SetGlobal("first", true)), "IsNotFirstTime", OldList(SetGlobal("again", true)))));
            var fieldEvent = PlaceActable<Old.FieldEvent>("OldEvent");
            Set(fieldEvent, "LoadingType", Old.FieldEvent.EventScriptLoadingType.Inline, "InlineScript", script,
                "InitializeOnStart", true);
            Engine.Step(3);

            Press(KeyCode.X);
            StepUntil(() => !fieldEvent.IsRunning, 60);
            Assert.True(Saves.GameContext.GetBool("first"));
            Assert.False(Saves.GameContext.HasKeyBool("again"));
            // The first act clears the first-time flag, so the next act takes the IsNotFirstTime
            // branch.
            Assert.False(fieldEvent.IsFirstTimeInGameContext);

            Engine.Step(5);
            Press(KeyCode.X);
            // The second play starts within the press, without a further step.
            Assert.True(fieldEvent.IsRunning);
            StepUntil(() => !fieldEvent.IsRunning, 60);
            Assert.True(Saves.GameContext.GetBool("again"));
        }

        /// <summary>
        /// Runs the Action stored under key in the temporary variable store; a key that is not in
        /// the store throws KeyNotFoundException, as the last test relies on.
        /// </summary>
        private static ExecuteActionInTemporaryVariableStoreCommand Run(string key) =>
            Set(new ExecuteActionInTemporaryVariableStoreCommand(), "key", key);

        [Fact]
        public void IxrolorNestedScriptsRunBeforeTheOuterScriptResumes()
        {
            NewGame();
            var log = new System.Collections.Generic.List<string>();
            var temporary = new RegularVariableStore();
            // Each named action adds its own name to the log, so the log records the order in
            // which the commands ran.
            foreach (var step in new[] { "a", "b", "c", "d", "e", "f" }) temporary.SetValue<Action>(step, () => log.Add(step));
            var inner = Asset("Inner", Set(new WaitCommand(), "seconds", 0.1f), Run("b"), SetTrue(VariableScope.Event, "inner"));
            // "insert" adds the inner script to the current context, with a callback that logs
            // "inserted" when the inner script has finished.
            temporary.SetValue<Action>("insert", () =>
                JalneNixEventScriptPlayer.Instance.CurrentContext.Insert(inner, () => log.Add("inserted")));
            // Both branches check MS-A-c1-p0000, and the log expects them to run, so a new game
            // starts in that state.
            IfScenarioStateBifurcation Reached(params EventCommand[] commands) =>
                Set(Set(new IfScenarioStateBifurcation(), "label", "MS-A-c1-p0000"), "commandList", List(commands));
            var outer = Asset("Outer",
                Run("a"),
                Set(new IfScenarioStateCommand(), "bifurcations", new[]
                {
                    Reached(Set(new WaitCommand(), "seconds", 0.1f), Run("c"),
                        Set(new IfScenarioStateCommand(), "bifurcations", new[] { Reached(Run("d")) })),
                }),
                Run("e"), Run("insert"), Run("f"), SetTrue(VariableScope.Event, "outer"));
            var player = JalneNixEventScriptPlayer.Instance;

            var playing = player.PlayAsync(new JalneNixEventPlayingOption(outer) { TemporaryVariables = temporary });
            // After one step only "a" has run, because the first branch then waits 0.1 s.
            Engine.Step();
            Assert.Equal(new[] { "a" }, log);
            StepUntil(() => playing.GetAwaiter().IsCompleted, 120);

            // Trace: a runs; after the wait, c runs; the nested branch runs d; then e; "insert"
            // queues the inner script, which waits 0.1 s, logs b and ends with "inserted"; only
            // after that does the outer script go on to f.
            Assert.Equal(new[] { "a", "c", "d", "e", "b", "inserted", "f" }, log);
            var variables = Saves.GameContext.s_ScriptVariables;
            // Event variables stay apart per script: "inner" lands in the inner asset's store and
            // "outer" only in the outer one.
            Assert.True(variables.GetStore(inner).HasKey("inner"));
            Assert.False(variables.GetStore(inner).HasKey("outer"));
            Assert.True(variables.GetStore(outer).HasKey("outer"));
        }

        [Fact]
        public void IxrolorCommandErrorsEndThePlayThroughTheErrorHook()
        {
            NewGame();
            var player = JalneNixEventScriptPlayer.Instance;
            var locker = Players.CurrentPlayerSubject.PlayerOperationLocker;
            // A missing temporary variable throws inside the command; an unknown provider inside the dialog module.
            foreach (var failing in new EventCommand[] { Run("missing"), Message("Nowhere", "unseen") })
            {
                var playing = player.PlayAsync(new JalneNixEventPlayingOption(
                    Asset("Failing", SetTrue(VariableScope.Temporary, "before"), failing, SetTrue(VariableScope.Temporary, "after"))));
                // The failure ends the play inside PlayAsync, so the task is already complete
                // before any step.
                Assert.True(playing.GetAwaiter().IsCompleted);
                var context = playing.GetAwaiter().GetResult();
                // One step before checking that the lock and the game-sequence freeze have been
                // released.
                Engine.Step();

                // Commands before the failing one have run and commands after it have not.
                Assert.True(context.TemporaryVariables.HasKey("before"));
                Assert.False(context.TemporaryVariables.HasKey("after"));
                Assert.Null(player.CurrentContext);
                Assert.False(locker.IsLocked);
                Assert.False(SubsystemManager.GetSystem<TimeManager>().IsGameSequenceFreezed);
            }

            // Both failures are logged as exceptions with their own messages.
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Exception && m.Message.StartsWith("System.Collections.Generic.KeyNotFoundException"));
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Exception && m.Message.Contains("Dialog provider \"Nowhere\" is not found."));
        }
    }
}
