/*
 * Bundles one save (header, full game context and incremental context) and moves it between memory
 * and a save slot as three MessagePack files, each named from the slot file name plus a suffix and
 * extension. Units come only from the static factories: a default or new game built in code, or a
 * load that reads all three files. Each factory calls OnLoaded to start the play-time clock. A
 * full save first updates the header and then writes the three files in order, while the
 * incremental save writes only the incremental context. Load failures are logged and come back as
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using MessagePack;
using MessagePack.Resolvers;
using JalneNix.LogicGraphs;
using JalneNix.Ixrolor;
using UnityEngine;
using UnityEngine.SceneManagement;
using JalneNix.ItemSystem;
using Debug = UnityEngine.Debug;

namespace JalneNix.MainSystems.Save
{
    public class SaveUnit
    {
        public SaveUnitHeader Header { get; }
        public GameContext GameContext { get; }
        public IncrementalGameContext IncrementalGameContext { get; }
        /// <summary>
        /// For a slot file name of "slot01", the three descriptors give "slot01-meta.mpc",
        /// "slot01-gctx.mpc" and "slot01-incr.mpc" in the slot's directory.
        /// </summary>
        public static SubfileInfo SubfileSaveUnitHeader { get; } = new SubfileInfo("meta", "mpc");
        public static SubfileInfo SubfileGameContext { get; } = new SubfileInfo("gctx", "mpc");

        public static SubfileInfo SubfileIncrementalGameContext { get; } = new SubfileInfo("incr", "mpc");

        public class SubfileInfo
        {
            public SubfileInfo(string suffix, string @extension)
            {
                Suffix = suffix;
                Extension = @extension;
            }

            public string Suffix { get; }
            public string Extension { get; }

            public string GetPath(SaveSlot slot)
            {
                return Path.Combine(slot.AbsoluteDirectory.FullName, $"{slot.FileName}-{Suffix}.{Extension}");
            }

            /// <summary>
            /// Glob matching every file of this kind in a directory, such as "*-gctx.mpc".
            /// </summary>
            public string GetFilenameFilter() => $"*-{Suffix}.{Extension}";
        }


        private SaveUnit(SaveUnitHeader header, GameContext gameContext, IncrementalGameContext incrementalGameContext)
        {
            Header = header;
            GameContext = gameContext;
            IncrementalGameContext = incrementalGameContext;
        }

        /// <summary>
        /// Set by OnLoaded and by each OnSave; OnSave adds the time elapsed since then to the
        /// header's play time.
        /// </summary>
        DateTime LoadedTime { get; set; }

        void OnLoaded()
        {
            LoadedTime = DateTime.Now;
        }

        void OnSave()
        {
            // If the unit was loaded at 10:00 and saved at 10:30, 30 minutes are added. LoadedTime
            // is then reset, so a second save at 10:45 adds only 15 minutes.
            Header.PlayingTime += DateTime.Now - LoadedTime;
            LoadedTime = DateTime.Now;
            Header.MainScenarioState = GameContext.ScenarioStates.MainScenario;
            Header.UpdateSavedTime();
        }

        void OnSaved()
        {
        }

        /// <summary>
        /// Every file a manual slot must have; IsValidSaveSlot checks all of them.
        /// </summary>
        private static IEnumerable<SubfileInfo> Subfiles
        {
            get
            {
                yield return SubfileSaveUnitHeader;
                yield return SubfileGameContext;
                yield return SubfileIncrementalGameContext;
            }
        }
        
        /// <summary>
        /// Auto slots count as valid without any disk check, and manual slots need all three
        /// subfiles present. Any other slot type throws.
        /// </summary>
        public static bool IsValidSaveSlot(SaveSlot slot)
        {
            switch (slot.SlotType)
            {
                case SaveSlotType.Auto:
                    return true;
                
                case SaveSlotType.Manual:
                    return Subfiles.All(s => File.Exists(s.GetPath(slot)));
                
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        #region LoadAndSave methods

        /// <summary>
        /// Builds a unit in memory with starter stats and a saving point named after the active
        /// scene, and sets one event play flag to true. Unlike CreateNewSaveUnit, it leaves
        /// s_EventStates unset and s_IsNewData false.
        /// </summary>
        public static SaveUnit LoadDefaultSaveUnit()
        {
            var header = new SaveUnitHeader();

            var gameContext = new GameContext
            {
                s_PlayerInfo = new PlayerInfo(
                    "Subject 10092",
                    $"{SceneManager.GetActiveScene().name}/SP0",
                    1,
                    10,
                    10,
                    9,
                    9),
                s_ItemPouch = new ItemPouch(new List<ItemGroup>()),
            };
            gameContext.SetBool(EventHelper_Uruins_Event00009.PlayFlagKey, true);

            var incrementalGameContext = new IncrementalGameContext();

            var saveUnit = new SaveUnit(
                header,
                gameContext,
                incrementalGameContext
            );

            saveUnit.OnLoaded();
            return saveUnit;
        }

        /// <summary>
        /// Fresh-game state: empty event states, the new-data flag set, a fixed saving point, HP 6
        /// of 6 and SP 8 of 8.
        /// </summary>
        public static SaveUnit CreateNewSaveUnit()
        {
            var header = new SaveUnitHeader();

            var gameContext = new GameContext
            {
                s_EventStates = new Dictionary<string, EventState>(),
                s_IsNewData = true,
                s_ItemPouch = new ItemPouch(new List<ItemGroup>()),
                s_PlayerInfo = new PlayerInfo(
                    "Subject 10092",
                    $"URuins_B4/SP0",
                    1,
                    6,
                    6,
                    8,
                    8),
            };

            var incrementalGameContext = new IncrementalGameContext();

            var saveUnit = new SaveUnit(
                header,
                gameContext,
                incrementalGameContext
            );

            saveUnit.OnLoaded();
            return saveUnit;
        }

        [ItemCanBeNull]
        public static async UniTask<SaveUnit> LoadSaveUnitAsync(SaveSlot slot, SaveUnitHeader loadedHeader)
        {
            try
            {
                EnsureResolverInitialized();

                // The files are read one after another. A missing or unreadable file throws inside
                // the try, and the method returns null.
                var header = await ReadSubfile<SaveUnitHeader>(slot, SubfileSaveUnitHeader);
                var gameContext = await ReadSubfile<GameContext>(slot, SubfileGameContext);
                var incrementalGameContext=  await ReadSubfile<IncrementalGameContext>(slot, SubfileIncrementalGameContext);
                
                var saveUnit = new SaveUnit(
                    header,
                    gameContext,
                    incrementalGameContext
                );

                saveUnit.OnLoaded();
                return saveUnit;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return null;
            }
        }

        /// <summary>
        /// Reads the whole file on a thread-pool task, then deserializes the bytes as T.
        /// </summary>
        static async UniTask<T> ReadSubfile<T>(SaveSlot slot, SubfileInfo subfile)
        {
            return MessagePackSerializer.Deserialize<T>(
                await ReadSaveFileAsync(subfile.GetPath(slot)).AsUniTask()
            );
        }

        /// <summary>
        /// Serializes the target and hands the path and bytes to JalneNixIO.RequestSave; the await
        /// completes when that request's task does.
        /// </summary>
        static async UniTask WriteSubfile<T>(SaveSlot slot, SubfileInfo subfile, T target)
        {
            var filename = subfile.GetPath(slot);
            var bytes = MessagePackSerializer.Serialize(target);
            await JalneNixIO.RequestSave(filename, bytes);
        }

        static async Task<byte[]> ReadSaveFileAsync(string saveFilePath)
        {
            return await Task.Run(() =>
            {
                return File.ReadAllBytes(saveFilePath);
            });
        }

        public static async UniTask SaveSaveUnitAsync(SaveSlot slot, SaveUnit saveUnit)
        {
            var sw = new Stopwatch();
            sw.Start();

            // OnSave runs before any write so the header carries the updated play time, main
            // scenario state and save time.
            saveUnit.OnSave();
            
            EnsureResolverInitialized();
            // The header is written first, and each later write waits for the previous one to
            // finish.
            await WriteSubfile(slot, SubfileSaveUnitHeader, saveUnit.Header);
            await WriteSubfile(slot, SubfileGameContext, saveUnit.GameContext);
            await WriteSubfile(slot, SubfileIncrementalGameContext, saveUnit.IncrementalGameContext);
            saveUnit.OnSaved();

            sw.Stop();
            Debug.Log($"SaveSaveUnitAsync: took {sw.ElapsedMilliseconds}ms");
        }

        public static async UniTask SaveSaveUnitIncrementalAsync([NotNull] SaveSlot slot, [NotNull] SaveUnit saveUnit)
        {
            var sw = new Stopwatch();
            sw.Start();
            
            EnsureResolverInitialized();
            // Only the incremental file is written; the header, its play time and the full context
            // stay as they were on disk.
            await WriteSubfile(slot, SubfileIncrementalGameContext, saveUnit.IncrementalGameContext);
            
            sw.Stop();
            Debug.Log($"SaveSaveUnitIncrementalAsync: took {sw.ElapsedMilliseconds}ms");
        }
        

        #endregion

        private static bool IsResolverInitialized = false;

        private static void EnsureResolverInitialized()
        {
            if (!IsResolverInitialized)
            {
                IsResolverInitialized = true;
            }
        }
    }

    public class NoSuchSaveUnitException : Exception
    {
        public NoSuchSaveUnitException()
        {
        }
    }
}
