/*
 * Drives save-system behaviour end to end: pause-menu reload and quit, SaveUnit round trips
 * through slot files, monuments and save points, incremental flags, scenario commands, broken slot
 * files, auto-slot rotation, and ScenarioState parsing and ordering. Async UniTask calls finish by
 * stepping the engine until their awaiter completes in Run. Event commands are built with fields
 * set by name and played through JalneNixEventScriptPlayer. Each test starts from FreshGame and
 * ends with EndGame. Tests that need a running game call NewGame themselves, some with an area
 * callback that builds extra scene objects.
 */
using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Ixrolor;
using JalneNix;
using JalneNix.Ixrolor;
using JalneNix.MainSystems.Save;
using JalneNix.Objects;
using JalneNix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using EventCommand = Ixrolor.EventCommand;
using EventExecutionContext = Ixrolor.EventExecutionContext;
using FieldEvent = JalneNix.EventSystem.FieldEvent;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// J04-J08: leaving the game, save slots on disk, saving in game, incremental flags and game
    /// variables. The in-game jobs run in a new game the host starts.
    /// </summary>
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Only FreshGame runs here, because the slot-file tests work without starting a game.
        /// </summary>
        public SaveTests()
        {
            FreshGame();
        }

        public void Dispose() => EndGame();

        /// <summary>
        /// GetResult rethrows a failure of the task, so a faulted save or load fails the test here.
        /// </summary>
        private static T Run<T>(UniTask<T> task)
        {
            StepUntil(() => task.GetAwaiter().IsCompleted);
            return task.GetAwaiter().GetResult();
        }

        private static void Run(UniTask task)
        {
            StepUntil(() => task.GetAwaiter().IsCompleted);
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the slot back from the listing by Id, so its header comes from the files. Single
        /// throws if the slot is missing or listed twice.
        /// </summary>
        private static SaveSlot Listed(SaveSlot slot) => SaveUnitIO.GetExistingSlots().Single(s => s.Id == slot.Id);

        /// <summary>
        /// Takes whatever auto-save slot is next. The rotation test shows the fifth save reusing
        /// the first save's slot.
        /// </summary>
        private static SaveSlot Save(SaveUnit unit)
        {
            var slot = SaveUnitIO.GetAutoSaveSlot();
            Run(SaveUnitIO.SaveAsync(unit, slot));
            return slot;
        }

        /// <summary>
        /// Plays commands through the game's event player; returns the play's context.
        /// </summary>
        private static EventExecutionContext Play(params EventCommand[] commands) =>
            Run(JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(new EventScript { CommandList = List(commands) })));

        /// <summary>
        /// Set returns the object it filled, so a command is built and configured in one
        /// expression.
        /// </summary>
        private static T Command<T>(params object[] fields) where T : EventCommand, new() => Set(new T(), fields);

        /// <summary>
        /// A temporary-scope reference; the result is read afterwards from the play context's
        /// TemporaryVariables.
        /// </summary>
        private static BoolVariableReference Temp(string key) => Variable(VariableScope.Temporary, key);

        [Fact]
        public void J04_SystemPageReloadsTheActiveSlotQuitsAndReturnsToTitle()
        {
            NewGame();
            var first = MainSystem.Instance;
            var slot = SaveUnitLoading.LatestActiveSaveSlot;
            // This HP change is never saved, so reading 6 after the reload shows the reload came
            // from the slot.
            Saves.GameContext.s_PlayerInfo.PlayerHP = 1;

            // Pause menu, system page, Reload.
            Press(KeyCode.Escape);
            Engine.Step(30);
            Choose(1);
            Choose(0);
            // The reload is complete once a new MainSystem exists, the game is initialized and the
            // SaveUnitLoading scene has unloaded.
            StepUntil(() => Initialized && MainSystem.Instance != first && !SceneManager.GetSceneByName("SaveUnitLoading").isLoaded);

            // A destroyed Unity object compares false, so this shows the old MainSystem is gone.
            Assert.False(first);
            Assert.Equal(slot.Id, SaveUnitLoading.LatestActiveSaveSlot.Id);
            Assert.Equal(6, Saves.GameContext.s_PlayerInfo.PlayerHP);

            // Pause menu, system page, Quit; then To title from the same page.
            Press(KeyCode.Escape);
            Engine.Step(30);
            Choose(1);
            Choose(2);
            // Quit only sets Engine.Quitting and leaves the page open, so To title can still be
            // chosen.
            Assert.True(Engine.Quitting);
            Choose(1);
            StepUntil(() => SceneManager.GetActiveScene().name == "Title");

            Assert.False(MainSystem.Instance);
            Assert.False(SubsystemManager.IsInitialized);
            // The only slot left is the one the new game created.
            Assert.Single(SaveUnitIO.GetExistingSlots());
        }

        [Fact]
        public void J05_SaveUnitRoundTripsThroughItsSlotFiles()
        {
            var unit = SaveUnit.CreateNewSaveUnit();
            var context = unit.GameContext;
            context.s_PlayerInfo.PlayerHP = 4;
            context.SetValue("count", 7);
            context.SetBool("door/open", true);
            context.GetReactiveProperty("name", "").Value = "Asagi";
            // Scenario text has the form prefix-route-c<chapter>-p<phase>, which the parse tests
            // below check.
            context.ScenarioStates.MainScenario.SetValue(ScenarioState.Parse("MS-B-c2-p0003"));
            context.ScenarioStates.GetState("SUB").Phase = 5;
            context.s_ScriptVariables.GetStore("event01").SetValue("talked", true);
            unit.IncrementalGameContext.BoolVariables["flag"] = true;
            unit.Header.PlaceId = "Hall";

            // Listed reloads the slot's header from disk before the whole unit is loaded.
            var slot = Listed(Save(unit));
            var loaded = Run(SaveUnitIO.LoadAsync(slot));

            // The header alone carries the main scenario state, without loading the unit.
            Assert.Equal("MS-B-c2-p0003", slot.Header.MainScenarioState.ToString());
            Assert.Equal("Hall", loaded.Header.PlaceId);
            var c = loaded.GameContext;
            Assert.Equal(4, c.s_PlayerInfo.PlayerHP);
            // SavingPoint is never set on this unit; the loaded value is the new unit's own.
            Assert.Equal("URuins_B4/SP0", c.s_PlayerInfo.SavingPoint);
            Assert.Equal(7, c.GetValue("count", 0));
            Assert.True(c.GetBool("door/open"));
            Assert.Equal("Asagi", c.GetValue("name", ""));
            Assert.Equal("MS-B-c2-p0003", c.ScenarioStates.MainScenario.ToString());
            Assert.Equal(5, c.ScenarioStates.GetState("SUB").Phase);
            Assert.Equal(true, c.s_ScriptVariables.GetStore("event01").GetValue("talked"));
            Assert.True(loaded.IncrementalGameContext.BoolVariables["flag"]);
        }

        [Fact]
        public void J06_SaveMonumentAndSavePointSaveTheCurrentPlaceToAnAutoSlot()
        {
            SaveMonument monument = null;
            IxrolorSavePoint point = null;
            SavePoint old = null;
            // The callback builds the scene objects the test acts on: a monument with an emissive
            // material, a save point whose script holds one SaveCommand, and a SavePoint with an
            // inline script.
            NewGame(area: () =>
            {
                var node = Node("Monument");
                Add<SpriteRenderer>(node).sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                node.GetComponent<SpriteRenderer>().sharedMaterial.SetFloat("_EmissionMultiplier", 2f);
                monument = Add<SaveMonument>(node, "chargeEffect", Add<ParticleSystem>(node));
                var asset = ScriptableObject.CreateInstance<EventScriptAsset>();
                asset.Script.CommandList.Add(new SaveCommand());
                point = Add<IxrolorSavePoint>(Node("Point"), "savingPointName", "Gate", "serializedAsset", asset);
                old = Add<SavePoint>(Node("OldPoint"), "SavingPointName", "Hall", "LoadingType", FieldEvent.EventScriptLoadingType.Inline);
                return new Component[] { point, old };
            });
            // Renderer.material gives the renderer's own material instance, which the monument
            // changes.
            var material = monument.GetComponent<SpriteRenderer>().material;
            var label = Object.FindObjectOfType<UIProgressPanel>().GetComponentInChildren<Text>();
            // After 70 frames the emission has settled at 0.
            Engine.Step(70);
            Assert.Equal(0f, material.GetFloat("_EmissionMultiplier"));
            Saves.GameContext.s_PlayerInfo.PlayerHP = 2;

            // Act raises the emission to 2 and shows the saving label in the progress panel.
            monument.Act();

            Assert.Equal(2f, material.GetFloat("_EmissionMultiplier"));
            Assert.Equal("セーブ中…", label.text);
            StepUntil(() => !SaveUnitIO.IsBusyForSaving.Value);
            Engine.Step(2);
            // After the save ends, the emission is partway down; 60 more frames bring it to 0.
            Assert.InRange(material.GetFloat("_EmissionMultiplier"), 0.01f, 1.99f);
            Engine.Step(60);
            Assert.Equal(0f, material.GetFloat("_EmissionMultiplier"));
            // Saving at the monument also resets PlayerHP from 2 to 6, and the slot stores 6.
            Assert.Equal(6, Saves.GameContext.s_PlayerInfo.PlayerHP);
            // The new game's slot plus the monument's save.
            Assert.Equal(2, SaveUnitIO.GetExistingSlots().Count());
            var saved = Run(SaveUnitIO.LoadAsync(Listed(SaveUnitLoading.LatestActiveSaveSlot)));
            Assert.Equal("URuins_B4/Monument", saved.GameContext.s_PlayerInfo.SavingPoint);
            Assert.Equal(6, saved.GameContext.s_PlayerInfo.PlayerHP);

            point.Act();
            // The save point runs its script, and the play is done once the player has no current
            // context.
            StepUntil(() => JalneNixEventScriptPlayer.Instance.CurrentContext == null);

            Assert.Equal(3, SaveUnitIO.GetExistingSlots().Count());
            var slot = Listed(SaveUnitLoading.LatestActiveSaveSlot);
            Assert.Equal("Gate", slot.Header.PlaceId);
            Assert.Equal("URuins_B4/Point", Run(SaveUnitIO.LoadAsync(slot)).GameContext.s_PlayerInfo.SavingPoint);

            // The old event system's save point only records the place.
            old.Act();
            // The place and saving point change in the current save, without a new slot.
            Assert.Equal("Hall", Saves.Current.Header.PlaceId);
            Assert.Equal("URuins_B4/OldPoint", Saves.GameContext.s_PlayerInfo.SavingPoint);
        }

        [Fact]
        public void J07_IncrementalFlagIsSetSavedAndRead()
        {
            NewGame();
            Saves.GameContext.s_PlayerInfo.PlayerHP = 3;

            // door is set to true and read back. unset is never set, so reading it gives its
            // defaultValue of true.
            var context = Play(
                Command<SetIncrementalGameContextFlag>("targetKey", "door", "value", Variable(VariableScope.Constant, null, true)),
                Command<GetIncrementalGameContextFlag>("targetKey", "door", "target", Temp("door")),
                Command<GetIncrementalGameContextFlag>("targetKey", "unset", "target", Temp("unset"), "defaultValue", true));

            Assert.True(context.TemporaryVariables.GetValue<bool>("door"));
            Assert.True(context.TemporaryVariables.GetValue<bool>("unset"));
            var saved = Run(SaveUnitIO.LoadAsync(Listed(SaveUnitLoading.LatestActiveSaveSlot)));
            Assert.True(saved.IncrementalGameContext.BoolVariables["door"]);
            // A flag that was only read, using its default, is not written to the slot.
            Assert.False(saved.IncrementalGameContext.BoolVariables.ContainsKey("unset"));
            // Only the incremental context is written: the unsaved HP stays out of the slot.
            Assert.Equal(6, saved.GameContext.s_PlayerInfo.PlayerHP);
        }

        [Fact]
        public void J08_ScenarioCommandsDriveStateActivationAndBranches()
        {
            ActivateByScenarioState chapter2 = null;
            NewGame(area: () =>
            {
                chapter2 = Add<ActivateByScenarioState>(Node("Chapter2"),
                    "activateAfter", "MS-A-c2-p0000", "activateUntil", "MS-A-c3-p0000");
                return new Component[] { chapter2 };
            });
            // The new game starts at MS-A-c1-p0000, which is before activateAfter.
            Assert.False(chapter2.gameObject.activeSelf);

            var branches = new[] { Branch("MS-A-c1-p0000", "c1"), Branch("MS-A-c2-p0001", "c2"), Branch("MS-A-c2-p0009", "late") };
            // The second set asks for an earlier state; the assert below shows the main scenario
            // stays at MS-A-c2-p0001.
            var context = Play(
                Command<SetScenarioStateCommand>("targetState", "MS-A-c2-p0001"),
                Command<SetScenarioStateCommand>("targetState", "MS-A-c1-p0005"),
                Command<GetScenarioStateCommand>("targetPhase", "MS-A-c2-p0000", "destination", Temp("reached")),
                Command<GetScenarioStateCommand>("targetPhase", "MS-A-c3-p0000", "destination", Temp("chapter3")),
                Command<IfScenarioStateCommand>("bifurcations", branches));

            Assert.Equal("MS-A-c2-p0001", Saves.GameContext.ScenarioStates.MainScenario.ToString());
            Assert.True(chapter2.gameObject.activeSelf);
            Assert.True(context.TemporaryVariables.GetValue<bool>("reached"));
            Assert.False(context.TemporaryVariables.GetValue<bool>("chapter3"));
            // Of the three labels, only the one equal to the current state, MS-A-c2-p0001, ran its
            // branch; the earlier c1-p0000 and the later c2-p0009 did not.
            Assert.True(context.TemporaryVariables.HasKey("c2"));
            Assert.False(context.TemporaryVariables.HasKey("c1") || context.TemporaryVariables.HasKey("late"));

            // Per-object keys: two objects keep their own value under their ObjectId.
            var a = ObjectWithId("A");
            var b = ObjectWithId("B");
            a.SetEventVariableBool("open", true);
            Assert.True(a.GetEventVariableBool("open"));
            Assert.False(b.GetEventVariableBool("open"));
            // The value is stored in the game context under a key built from the variable type,
            // the name and the object.
            Assert.True(Saves.GameContext.GetBool(GameContext.GetKey(VariableType.EventVariable, "open", a)));
        }

        [Fact]
        public void SetScenarioStateWithUnparsableTextEndsThePlayWithAnError()
        {
            NewGame();

            Play(Command<SetScenarioStateCommand>("targetState", "MS-A-2"));

            // The malformed text is logged as a FormatException and the main scenario keeps its
            // new-game value.
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Exception && m.Message.Contains("FormatException"));
            Assert.Equal("MS-A-c1-p0000", Saves.GameContext.ScenarioStates.MainScenario.ToString());
        }

        /// <summary>
        /// A branch whose commands mark key in the temporary variables.
        /// </summary>
        private static IfScenarioStateBifurcation Branch(string label, string key) => Set(new IfScenarioStateBifurcation(), "label", label,
            "commandList", List(Command<GetIncrementalGameContextFlag>("targetKey", "none", "target", Temp(key))));

        /// <summary>
        /// UpdateId gives each object its own id, so A and B read different keys.
        /// </summary>
        private static FieldEvent ObjectWithId(string name)
        {
            var id = new ObjectId();
            id.UpdateId();
            return Add<FieldEvent>(Node(name), "_ObjectId", id);
        }

        [Fact]
        public void BrokenOrMissingSlotFilesAreSkippedOrFailToLoad()
        {
            var auto = Listed(Save(SaveUnit.CreateNewSaveUnit()));
            Assert.True(SaveUnitIO.TryGetNewManualSaveSlot(out var manual));
            Run(SaveUnitIO.SaveAsync(SaveUnit.CreateNewSaveUnit(), manual));
            var directory = auto.AbsoluteDirectory.FullName;
            // A malformed meta file and an empty one are put beside the real slots; then each
            // slot's game-context subfile is deleted.
            File.WriteAllBytes(Path.Combine(directory, "1-broken-meta.mpc"), new byte[] { 0xc1, 0x00 });
            File.WriteAllBytes(Path.Combine(directory, "stray-meta.mpc"), new byte[0]);
            File.Delete(SaveUnit.SubfileGameContext.GetPath(manual));
            File.Delete(SaveUnit.SubfileGameContext.GetPath(auto));

            SaveUnitIO.UpdateSaveSlotsFromFileSystem();

            // Only the auto slot is listed: auto slots are not checked for their subfiles.
            Assert.Equal(auto.Id, Assert.Single(SaveUnitIO.GetExistingSlots()).Id);
            // The manual slot is reported as invalid and dropped from the listing.
            Assert.Contains(Engine.LogMessages, m => m.Message == "[SaveUnitIO] Invalid SaveUnit has been detected: " + manual.FileName);
            // Loading the auto slot returns null and logs the missing subfile as an exception.
            Assert.Null(Run(SaveUnitIO.LoadAsync(auto)));
            Assert.Contains(Engine.LogMessages, m => m.Type == LogType.Exception && m.Message.Contains("FileNotFoundException"));
            // The manual slot is no longer listed, and loading it throws ArgumentException.
            Assert.Throws<ArgumentException>(() => SaveUnitIO.LoadAsync(manual).GetAwaiter().GetResult());
        }

        [Fact]
        public void AutoSavesRotateThroughFourSlotsReplacingTheOldest()
        {
            var first = Save(SaveUnit.CreateNewSaveUnit());
            for (int i = 0; i < 3; i++) Save(SaveUnit.CreateNewSaveUnit());
            var unit = SaveUnit.CreateNewSaveUnit();
            unit.Header.PlaceId = "fifth";

            // Four auto slots already exist, so the fifth save goes back to the first one.
            var fifth = Save(unit);

            Assert.Equal(first.Id, fifth.Id);
            var slots = SaveUnitIO.GetExistingSlots().ToList();
            Assert.Equal(4, slots.Count);
            Assert.Equal("fifth", slots.Single(s => s.Id == first.Id).Header.PlaceId);
        }

        [Theory]
        [InlineData("MS-A-c3-p0012", "MS", "A", 3, 12)]
        [InlineData("SUB-B-c10-p7", "SUB", "B", 10, 7)]
        public void ScenarioStateParsesItsText(string text, string prefix, string route, int chapter, int phase)
        {
            var state = ScenarioState.Parse(text);

            Assert.Equal((prefix, route, chapter, phase), (state.Prefix, state.Route, state.Chapter, state.Phase));
            // == compares parsed values, so a round trip through ToString gives an equal state.
            Assert.True(ScenarioState.Parse(state.ToString()) == state);
        }

        [Theory]
        [InlineData("MS-A-c1")]
        [InlineData("MS-A-c1-p0000-x")]
        [InlineData("MS-A-1-p0000")]
        [InlineData("MS-A-c1-0000")]
        [InlineData("MS-A-cX-p0000")]
        public void ScenarioStateRejectsMalformedText(string text)
        {
            // Rejected forms are a missing phase, an extra segment, a chapter without c, a phase
            // without p, and a chapter that is not a number; state stays null on failure.
            Assert.False(ScenarioState.TryParse(text, out var state));
            Assert.Null(state);
        }

        [Fact]
        public void ScenarioStatesCompareByChapterThenPhaseWithinARoute()
        {
            ScenarioState S(string text) => ScenarioState.Parse(text);

            // Across routes the operators compare by chapter, so A c2 is less than B c3. With
            // equal chapters and different routes they throw, and a different prefix always
            // throws.
            Assert.True(S("MS-A-c2-p0010") < S("MS-B-c3-p0000"));
            Assert.True(S("MS-B-c3-p0000") > S("MS-A-c2-p0010"));
            Assert.True(S("MS-A-c2-p0001") < S("MS-A-c2-p0003"));
            Assert.False(S("MS-A-c2-p0003") < S("MS-A-c2-p0003"));
            Assert.True(S("MS-B-c2-p0003") <= S("MS-B-c2-p0003"));
            // Comparing with null gives false rather than throwing.
            Assert.False(S("MS-A-c1-p0000") < null);
            Assert.Throws<ArgumentException>(() => S("MS-A-c2-p0001") < S("MS-B-c2-p0003"));
            Assert.Throws<ArgumentException>(() => S("MS-A-c1-p0000") > S("SUB-A-c1-p0000"));
            // The comparer orders across routes by chapter, then phase, so A c2-p0005 comes before
            // B c2-p0000 even though the operators would throw on that pair.
            var sorted = new[] { S("MS-B-c2-p0000"), S("MS-A-c2-p0005"), S("MS-B-c1-p0009") }.OrderBy(s => s, new ScenarioStateComparer());
            Assert.Equal(new[] { "MS-B-c1-p0009", "MS-A-c2-p0005", "MS-B-c2-p0000" }, sorted.Select(s => s.ToString()));
        }
    }
}
