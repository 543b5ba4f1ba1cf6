using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Ixrolor;
using JalneNix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Shared test helpers: serialized-field access by reflection, as the editor sets them, a
    /// fresh engine with temporary data folders, frames and keys, and a new game from the title.
    /// </summary>
    public static class TestUtil
    {
        public static T Set<T>(T target, string field, object value) => GameScenes.Set(target, field, value);

        /// <summary>
        /// Resets the engine and the game's static state that an earlier test may have left
        /// mid-way (subsystems, save locks, the shared save queue), and points
        /// persistentDataPath at a new temporary folder.
        /// </summary>
        public static string FreshEngine()
        {
            if (SubsystemManager.IsInitialized)
            {
                try
                {
                    SubsystemManager.DisposeSystems();
                }
                catch (Exception)
                {
                }
            }

            ((IList)GameScenes.Field(typeof(SubsystemManager), "subsystems").GetValue(null)).Clear();
            Engine.Reset();
            AssetRegistry.Clear();
            foreach (var locker in new[] { SaveUnitIO.IsBusyForSavingLocker, SaveUnitIO.IsBusyForLoadingLocker })
            {
                foreach (var key in GameScenes.Get<List<object>>(locker, "Keys").ToArray()) locker.Unlock(key);
            }

            // Engine.Reset drops the waits of a save left running, which would hold the queue.
            var queue = GameScenes.Field(typeof(JalneNixIO), "Saving").GetValue(null);
            Set(queue, "IsRunning", false);
            foreach (var name in new[] { "Requests", "SavingRecords" })
            {
                var records = GameScenes.Get<object>(queue, name);
                records.GetType().GetMethod("Clear").Invoke(records, null);
            }

            var dir = Path.Combine(Path.GetTempPath(), "jalnenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Engine.SetPaths(dir, UnityEngine.Application.streamingAssetsPath);
            return dir;
        }

        /// <summary>
        /// FreshEngine, the save slots read from the new folder and the host's scenes registered;
        /// returns the registered MainSystem prefab.
        /// </summary>
        public static GameObject FreshGame()
        {
            FreshEngine();
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            return GameScenes.Register();
        }

        /// <summary>
        /// Ends the game as the process does: subsystems disposed, Application.Quit, engine reset.
        /// </summary>
        public static void EndGame()
        {
            if (SubsystemManager.IsInitialized) SubsystemManager.DisposeSystems();
            Application.Quit();
            Engine.Reset();
        }

        /// <summary>
        /// The first loaded component of that type on an object of that name.
        /// </summary>
        public static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(c => c.name == name);

        public static bool Initialized => MainSystem.Instance && MainSystem.Instance.Status.Value == MainSystemStatus.Initialized;

        public static PlayerSystem Players => SubsystemManager.GetSystem<PlayerSystem>();

        public static SaveSystem Saves => SubsystemManager.GetSystem<SaveSystem>();

        /// <summary>
        /// The exceptions logged, less those the first commit's own teardown logs when the game is
        /// left, as in Unity: an Update in the frame of the unload, or an OnDestroy after it, asking
        /// for MainSystem or a subsystem once they are gone.
        /// </summary>
        public static string[] Thrown => Engine.LogMessages.Where(m => m.Type == LogType.Exception).Select(m => m.Message)
            .Where(m => !new[] { "PauseMenu.OnDestroy", "UIShop.OnDestroy", "PlayerSubject.Update", "UISoulGlyphsManager.Update" }.Any(m.Contains))
            .ToArray();

        public static void NoErrors() => Assert.Equal("", string.Join("\n", Engine.LogMessages
            .Where(m => m.Type == LogType.Exception || m.Type == LogType.Error).Select(m => m.Message)));

        /// <summary>
        /// Runs frames until done, at most frames; fails with the last log lines.
        /// </summary>
        public static void StepUntil(Func<bool> done, int frames = 6000)
        {
            for (int i = 0; i < frames && !done(); i++) Engine.Step();
            Assert.True(done(), string.Join("\n", Engine.LogMessages.Skip(Math.Max(0, Engine.LogMessages.Count - 30)).Select(m => m.Message)));
        }

        /// <summary>
        /// Holds key for frames, then runs one frame more.
        /// </summary>
        public static void Press(KeyCode key, int frames = 1)
        {
            StandInKeyboard.Press(key, frames);
            Engine.Step(frames + 1);
        }

        /// <summary>
        /// Submits the item at index of the active menu group, moving there from its top, then
        /// gives the menus half a second to move.
        /// </summary>
        public static void Choose(int index)
        {
            for (int i = 0; i < 4; i++) Press(KeyCode.UpArrow);
            for (int i = 0; i < index; i++) Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Engine.Step(28);
        }

        /// <summary>
        /// A new game from the title as the host starts it, until the first area is ready and
        /// SaveUnitLoading gone. area, when given, adds to the first area and returns what its
        /// AreaInitializer initializes.
        /// </summary>
        public static void NewGame(Func<IEnumerable<Component>> area = null)
        {
            if (area != null)
            {
                SceneRegistry.Register(GameScenes.FirstArea, () =>
                {
                    GameScenes.BuildArea();
                    Set(GameObject.Find("AreaRoot").GetComponent<AreaInitializer>(), "Initializables", area().ToArray());
                });
            }

            GameScenes.Boot();
            StepUntil(() => Skeu.SkeuManager.Instance && Skeu.SkeuManager.Instance.FocusedMenuItem != null);
            Press(KeyCode.Return);
            StepUntil(() => Initialized && SubsystemManager.GetSystem<AreaSystem>().Primary?.CurrentState == AreaSystem.AreaState.Ready
                && !SceneManager.GetSceneByName("SaveUnitLoading").isLoaded);
        }

        public static BoolVariableReference Variable(VariableScope scope, string key, bool constant = false) =>
            GameScenes.Set(new BoolVariableReference(), "scope", scope, "key", key, "constant", constant);

        public static EventCommandList List(params EventCommand[] commands)
        {
            var list = new EventCommandList();
            foreach (var command in commands) list.Add(command);
            return list;
        }
    }
}
