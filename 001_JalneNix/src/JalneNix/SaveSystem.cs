/*
 * Holds the currently loaded SaveUnit and writes it either to the auto-save slot or incrementally
 * to the active slot. A saving message is shown on the progress panel while each write runs.
 * GameContext is read through Current, so SetSaveUnit must run before anything uses it.
 */
using System;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using JalneNix.UI;
using ORLL.Unity;
using UnityEngine;

namespace JalneNix
{
    public class SaveSystem : ISubsystem, IDebugMenuPage
    {
        /// <summary>
        /// Shared message shown on the progress panel for the duration of any save.
        /// </summary>
        private static readonly LocalizedString savingMessage = new LocalizedString("UI/System/Progress_SavingMessage");
        
        public SaveUnit Current { get; private set; }
        /// <summary>
        /// Throws if read before a SaveUnit has been set, because Current is still null.
        /// </summary>
        public GameContext GameContext => Current.GameContext;
        public ScenarioStateDefinition ScenarioStateDefinition { get; }

        public SaveSystem(ScenarioStateDefinition scenarioStateDefinition)
        {
            this.ScenarioStateDefinition = scenarioStateDefinition;
        }

        /// <summary>
        /// Replaces the current unit without saving anything. Later saves write whatever unit was
        /// set last.
        /// </summary>
        public void SetSaveUnit(SaveUnit loadedSaveUnit)
        {
            Current = loadedSaveUnit;
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
        }

        public void DisposeSystem()
        {
        }

        public async UniTask SaveCurrentAsAuto()
        {
            var progress = SubsystemManager.GetSystem<UIProgressPanel>();
            // Disposing the handle from Add removes the message, including when the save throws.
            using (progress.Add(savingMessage))
            {
                var save = SaveUnitIO.GetAutoSaveSlot();
                await SaveUnitIO.SaveAsync(Current, save);
                // The slot is marked active only after the write completes. A failed write leaves
                // the previous active slot in place.
                SaveUnitLoading.SetActiveSaveSlot(save);
            }
        }

        public async UniTask SaveCurrentIncremental()
        {
            var progress = SubsystemManager.GetSystem<UIProgressPanel>();
            using (progress.Add(savingMessage))
            {
                var save = SaveUnitLoading.LatestActiveSaveSlot;
                // With no active slot yet, the incremental save is skipped with a warning rather
                // than throwing.
                if (save == null)
                {
                    Debug.LogWarning("[SaveSystem] Failed to save incremental game context because there is no active SaveSlot. This can be ignored playing on editor.");
                    return;
                }
                await SaveUnitIO.SaveIncrementalAsync(Current, save);
                SaveUnitLoading.SetActiveSaveSlot(save);
            }
        }

        public string DebugMenuPageName => "SaveSystem";

        public void OnDebugMenuGUI()
        {
            // Checked first, because GameContext would throw on a null Current.
            if (Current != null)
            {
                GUILayout.Label("SaveUnit Loaded");
                GameContext.OnGUIGameContextPage();
            }
            else
            {
                GUILayout.Label("No SaveUnit is loaded");
            }
        }
    }
}
