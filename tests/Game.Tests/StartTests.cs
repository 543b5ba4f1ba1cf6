/*
 * Drives the game from boot through the title menu into play, one engine frame at a time, and
 * checks each stage by scene name, log messages, saved slots and subsystem state. The constructor
 * runs FreshGame and Dispose runs EndGame, so every test starts on a reset engine with an empty
 * save folder. Slots written with Save before boot are what the title lists. BootToMenu returns
 * once the title's menu has a focused item, and only then do the tests press keys.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using JalneNix;
using JalneNix.MainSystems.Save;
using Skeu;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;

namespace Game.Tests
{
    /// <summary>
    /// J01-J03: the start path as the host runs it, from the boot hooks through the title to the
    /// player standing in the first area.
    /// </summary>
    public class StartTests : IDisposable
    {
        public StartTests()
        {
            // Each test gets a new temporary persistentDataPath, so slots saved by an earlier test
            // never show on this title.
            FreshGame();
        }

        // The game quits: DiscordIntegration drops its client.
        public void Dispose() => EndGame();

        private static void BootToMenu()
        {
            Boot();
            // Boot only starts the host. The title menu takes input once SkeuManager exists and
            // has focused an item, which can take several frames.
            StepUntil(() => SkeuManager.Instance && SkeuManager.Instance.FocusedMenuItem != null);
        }

        /// <summary>
        /// Saves a new game's unit, changed first, to a new auto slot as the game saves.
        /// </summary>
        private static SaveSlot Save(Action<SaveUnit> change)
        {
            var unit = SaveUnit.CreateNewSaveUnit();
            change(unit);
            var slot = SaveUnitIO.GetAutoSaveSlot();
            var saving = SaveUnitIO.SaveAsync(unit, slot);
            // The save runs on engine frames, so frames are stepped until the task leaves Pending.
            // A failed or canceled save then fails here rather than later at the title.
            StepUntil(() => saving.Status != UniTaskStatus.Pending);
            Assert.Equal(UniTaskStatus.Succeeded, saving.Status);
            return slot;
        }

        [Fact]
        public void J01_BootRunsTheHooksAndLoadsTitle()
        {
            Boot();
            // Two frames are enough for the boot hooks to run and for Title to become the active
            // scene.
            Engine.Step(2);

            Assert.Equal("Title", SceneManager.GetActiveScene().name);
            Assert.True(PlayerPrefs.HasKey("JalneNix.GraphicsSettings.DisplaySettingsSet.Width"));
            Assert.Contains(Engine.LogMessages, m => m.Message == "[DiscordIntegration] Initialized.");
            Assert.Contains(Engine.LogMessages, m => m.Message == "[DiscordIntegration] SetActivity(): Ok");
            Assert.True(Time.unscaledTime > 0f);
            // The global shader time must equal the unscaled time of the same frame, not lag a
            // frame behind.
            Assert.Equal(Time.unscaledTime, Shader.GetGlobalFloat("_UnscaledTime"));
            Assert.DoesNotContain(Engine.LogMessages, m => m.Type == LogType.Exception);
        }

        [Fact]
        public void J02_TitleListsSlotsNewestFirstAndASubmittedSlotContinues()
        {
            // Both are auto slots, written in this order, so the one with PlayerHP 3 is the newer
            // and must be listed first.
            Save(u => u.Header.PlaceId = "older");
            var newer = Save(u =>
            {
                u.Header.PlaceId = "newer";
                u.GameContext.s_PlayerInfo.PlayerHP = 3;
            });
            BootToMenu();

            var labels = GameObject.Find("SaveSlots").GetComponentsInChildren<SkeuMenuItem>()
                .Select(i => i.GetComponentInChildren<Text>().text).ToArray();
            // The three fixed entries come first, then one entry per slot with the newest first:
            // two slots make five labels.
            Assert.Equal(new[] { "Author", "Quit", "New Game" }, labels.Take(3));
            Assert.EndsWith("newer", labels[3]);
            Assert.EndsWith("older", labels[4]);
            Assert.Equal(5, labels.Length);

            // Focus starts on New Game, so one step down reaches the newest slot, and submitting
            // it goes through the SaveUnitLoading scene.
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            StepUntil(() => SceneManager.GetActiveScene().name == "SaveUnitLoading");
            StepUntil(() => Initialized);

            Assert.Equal(newer.Id, SaveUnitLoading.LatestActiveSaveSlot.Id);
            Assert.Equal(3, Saves.GameContext.s_PlayerInfo.PlayerHP);
            // Continuing writes no new slot; the two saved above are still all there is.
            Assert.Equal(2, SaveUnitIO.GetExistingSlots().Count());
        }

        /// <summary>
        /// The entries above new game: the author's page opens, then quit ends the game.
        /// </summary>
        [Fact]
        public void TitleAuthorEntryOpensItsPageAndQuitEndsTheGame()
        {
            BootToMenu();
            // Two steps up from the focused New Game reach the author entry; one step down from
            // there is Quit.
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Press(KeyCode.Return);
            Assert.Contains(Engine.LogMessages, m => m.Message == "OpenURL: https://twitter.com/game_author");
            Assert.False(Engine.Quitting);

            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.True(Engine.Quitting);
            // Quitting only raises the engine's flag; no scene is unloaded.
            Assert.Equal("Title", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void J03_NewGameSavesLoadsTheAreaAndSpawnsThePlayerAtSP0()
        {
            NewGame();

            // A new game writes exactly one slot, an auto slot, and makes it the active slot.
            var slot = Assert.Single(SaveUnitIO.GetExistingSlots());
            Assert.Equal(SaveSlotType.Auto, slot.SlotType);
            Assert.Equal(slot.Id, SaveUnitLoading.LatestActiveSaveSlot.Id);
            var area = SubsystemManager.GetSystem<AreaSystem>();
            Assert.Equal(FirstArea, area.Primary.AreaName);
            Assert.Equal(AreaSystem.AreaState.Ready, area.Primary.CurrentState);
            var players = Players;
            var savePoint = area.GetSavePoint(FirstArea, "SP0").position;
            // The player stands at SP0's x and y, with z fixed at -1.5.
            Assert.Equal(new Vector3(savePoint.x, savePoint.y, -1.5f), players.Yokaze.transform.position);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultBody, players.CurrentPlayerSubject.PlayerOperationState);
        }

        [Fact]
        public void SaveUnitLoadingSendsASlotWithoutHeaderBackToTitle()
        {
            // This manual slot is built on the data folder itself and has no header saved. Loading
            // it must fall back to Title without ever creating MainSystem.
            SaveUnitLoading.ReserveSaveSlotToLoad(new SaveSlot(Application.persistentDataPath, SaveSlotType.Manual));
            SceneManager.LoadScene("SaveUnitLoading");
            StepUntil(() => SceneManager.GetActiveScene().name == "Title");

            Assert.Contains(Engine.LogMessages, m => m.Message == "[SaveUnitLoading] SaveSlot to load is not specified.");
            Assert.False(MainSystem.Instance);
        }
    }
}
