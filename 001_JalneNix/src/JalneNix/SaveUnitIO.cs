/*
 * Keeps the list of save slots found on disk and tracks scenario progress values. SaveUnitIO reads
 * the header files in one folder under the persistent data path and caches the slots that pass
 * validation until a save clears the cache. It hands out new manual or auto slots while each type
 * is under its cap of four, and once the auto cap is reached it reuses the auto slot with the
 * oldest save time. Saves and loads each hold a locker whose state drives a reactive busy flag,
 * and a second call made while that flag is set throws. SaveUnitLoading runs at scene start: it
 * loads a reserved slot, or it creates a new unit and saves it to an auto slot, then it builds the
 * main system from a prefab and starts it. ScenarioState orders progress by chapter and then
 * phase, and ScenarioStateStore keeps one main scenario plus sub scenarios keyed by prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using MessagePack;
using ORLL.Unity;
using JalneNix.MainSystems.Save;
using JalneNix.Ixrolor;
using JalneNix.UI;
using Seldemex.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace JalneNix
{
    public static class SaveUnitIO
    {
        /// <summary>
        /// Path relative to Application.persistentDataPath; AbsoluteSaveUnitDirectoryPath trims any
        /// trailing slash from the base before joining it with "/".
        /// </summary>
        private static readonly string saveUnitDirectoryPath = "UserData/SaveUnits/0";
        /// <summary>
        /// Cache flag for existingSlots. FetchExistingSlots sets it, and each successful save
        /// clears it, so the next read rescans the folder.
        /// </summary>
        private static bool isExistingSlotsFetched = false;
        private static readonly List<SaveSlot> existingSlots = new List<SaveSlot>();

        private static string AbsoluteSaveUnitDirectoryPath =>
            Application.persistentDataPath.TrimEnd('/', '\\') + "/" + saveUnitDirectoryPath;

        private static int MaximumManualSaveSlotCount => 4;
        private static int MaximumAutoSaveSlotCount => 4;

        /// <summary>
        /// The busy properties mirror each locker's lock-state stream, so they report true exactly
        /// while some caller holds a Lock() from that locker.
        /// </summary>
        static SaveUnitIO()
        {
            IsBusyForSaving = IsBusyForSavingLocker.OnLockStateChanged.ToReactiveProperty();
            IsBusyForLoading = IsBusyForLoadingLocker.OnLockStateChanged.ToReactiveProperty();
        }

        public static LockerSubject IsBusyForSavingLocker { get; } = new LockerSubject();
        public static LockerSubject IsBusyForLoadingLocker { get; } = new LockerSubject();
        public static IReadOnlyReactiveProperty<bool> IsBusyForSaving { get; }
        public static IReadOnlyReactiveProperty<bool> IsBusyForLoading { get; }

        public static async UniTask SaveAsync(SaveUnit target, SaveSlot slot)
        {
            // Rejects overlapping saves without queueing them, so callers should check
            // IsBusyForSaving first.
            if (IsBusyForSaving.Value) throw new InvalidOperationException();
            // The using block releases the lock only after the awaited save finishes, so the busy
            // flag spans the whole write.
            using (IsBusyForSavingLocker.Lock()) await SaveUnit.SaveSaveUnitAsync(slot, target);
            // Runs after the write so the next GetExistingSlots rescans the folder and picks up
            // the new or changed header file.
            InvalidateExistingSlots();
        }

        public static async UniTask SaveIncrementalAsync(SaveUnit target, SaveSlot slot)
        {
            if (IsBusyForSaving.Value) throw new InvalidOperationException();
            using (IsBusyForSavingLocker.Lock()) await SaveUnit.SaveSaveUnitIncrementalAsync(slot, target);
            InvalidateExistingSlots();
        }

        public static async UniTask<SaveUnit> LoadAsync(SaveSlot slot)
        {
            // A slot made by the public constructor has no header and stands for a save not yet
            // written; only slots built by FromHeaderFile carry one.
            if (slot.Header == null) throw new ArgumentException("This SaveSlot is not for loading.");
            if (IsBusyForLoading.Value) throw new InvalidOperationException();
            // Loading leaves the slot cache alone because nothing on disk changes.
            using (IsBusyForLoadingLocker.Lock()) return await SaveUnit.LoadSaveUnitAsync(slot, slot.Header);
        }

        private static void FetchExistingSlots(bool forceUpdate = false)
        {
            if (!forceUpdate && isExistingSlotsFetched) return;

            Debug.Log("[SaveUnitIO] FetchExistingSlots runs.");

            existingSlots.Clear();
            isExistingSlotsFetched = true;
            DirectoryInfo directory = new DirectoryInfo(AbsoluteSaveUnitDirectoryPath);
            // Creating the folder first lets the first run enumerate an empty directory instead of
            // failing on a missing path.
            directory.Create();
            foreach (FileInfo file in
                     directory.EnumerateFiles(SaveUnit.SubfileSaveUnitHeader.GetFilenameFilter()))
            {
                // Files whose names or contents fail to parse are skipped silently, so one bad
                // header cannot block the rest of the list.
                try
                {
                    SaveSlot slot = SaveSlot.FromHeaderFile(file);
                    // Slots that parse but fail SaveUnit's validation are logged and left out of
                    // the cache.
                    if (!SaveUnit.IsValidSaveSlot(slot))
                    {
                        Debug.LogWarning("[SaveUnitIO] Invalid SaveUnit has been detected: " + slot.FileName);
                        continue;
                    }

                    existingSlots.Add(slot);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private static void InvalidateExistingSlots() => isExistingSlotsFetched = false;

        public static void UpdateSaveSlotsFromFileSystem()
        {
            FetchExistingSlots(true);
        }

        /// <summary>
        /// Returns the shared cached list itself, not a copy; a forced refresh clears and refills
        /// that same instance.
        /// </summary>
        public static IEnumerable<SaveSlot> GetExistingSlots()
        {
            FetchExistingSlots();
            return existingSlots;
        }

        public static bool TryGetNewManualSaveSlot(out SaveSlot result)
        {
            // With the cap of four, a fifth manual slot is refused and result is null; the new
            // slot gets a fresh id and is not added to the cache until a save rescans.
            if (GetExistingSlots().Where(s => s.SlotType == SaveSlotType.Manual).Count() < MaximumManualSaveSlotCount)
                result = new SaveSlot(AbsoluteSaveUnitDirectoryPath, SaveSlotType.Manual);
            else result = null;
            return result != null;
        }

        /// <summary>
        /// Creates a new auto slot while fewer than four exist, and otherwise overwrites the auto
        /// slot with the earliest SavedTimeUtc. Example: with auto slots saved at 10:00, 09:00,
        /// 11:00 and 08:30, the 08:30 slot is returned.
        /// </summary>
        public static SaveSlot GetAutoSaveSlot()
        {
            if (TryGetAutoSaveSlot(out SaveSlot result)) return result;

            var candidates = GetExistingSlots().Where(s => s.SlotType == SaveSlotType.Auto);
            DateTime minimumDateTime = default;
            SaveSlot minimumDateTimeSlot = null;
            foreach (SaveSlot slot in candidates)
            {
                // Cached slots come from FromHeaderFile, so Header is set on every candidate here.
                DateTime dateTime = slot.Header.SavedTimeUtc;
                // The null check accepts the first candidate whatever its time, so the default
                // DateTime start value never wins by itself.
                if (minimumDateTimeSlot == null || dateTime.CompareTo(minimumDateTime) < 0)
                {
                    minimumDateTimeSlot = slot;
                    minimumDateTime = dateTime;
                }
            }

            return minimumDateTimeSlot;
        }

        private static bool TryGetAutoSaveSlot(out SaveSlot result)
        {
            if (GetExistingSlots().Where(s => s.SlotType == SaveSlotType.Auto).Count() < MaximumAutoSaveSlotCount)
                result = new SaveSlot(AbsoluteSaveUnitDirectoryPath, SaveSlotType.Auto);
            else result = null;
            return result != null;
        }
    }

    public class SaveSlot
    {
        public SaveSlot(string absoluteDirectoryPath, SaveSlotType slotType)
        {
            AbsoluteDirectory = new DirectoryInfo(absoluteDirectoryPath);
            // The dashes are removed so the id holds none, which lets FromHeaderFile split a
            // header file name on '-' into exactly three parts.
            Id = Guid.NewGuid().ToString().Replace("-", "");
            SlotType = slotType;
        }

        private SaveSlot(string absoluteDirectoryPath, string id, SaveSlotType slotType, SaveUnitHeader header)
        {
            AbsoluteDirectory = new DirectoryInfo(absoluteDirectoryPath);
            Id = id;
            SlotType = slotType;
            Header = header;
        }

        public DirectoryInfo AbsoluteDirectory { get; }
        public string Id { get; }
        public SaveSlotType SlotType { get; }
        public SaveUnitHeader Header { get; }

        /// <summary>
        /// Expects a name of the form "&lt;slot type number&gt;-&lt;id&gt;-&lt;header suffix&gt;"
        /// plus an extension; any other shape throws ArgumentException, which FetchExistingSlots
        /// swallows.
        /// </summary>
        public static SaveSlot FromHeaderFile(FileInfo file)
        {
            string[] fields = Path.GetFileNameWithoutExtension(file.Name).Split('-');
            if (fields.Length != 3) throw new ArgumentException();
            if (!int.TryParse(fields[0], out int slotTypeIndex)) throw new ArgumentException();
            if (fields[2] != SaveUnit.SubfileSaveUnitHeader.Suffix) throw new ArgumentException();

            byte[] bytes = File.ReadAllBytes(file.FullName);
            // The header is read in full when the folder is scanned, so the list can show save
            // data without loading the whole unit.
            SaveUnitHeader header = MessagePackSerializer.Deserialize<SaveUnitHeader>(bytes, MessagePackUtility.DefaultOptions);
            return new SaveSlot(file.Directory.FullName, fields[1], (SaveSlotType) slotTypeIndex, header);
        }

        /// <summary>
        /// Type number and id only; the header file name adds a further "-" and the header suffix,
        /// as FromHeaderFile parses it.
        /// </summary>
        public string FileName => $"{(int) SlotType}-{Id}";
    }

    [Serializable]
    [MessagePackObject]
    public class ScenarioState
    {
        /// <summary>
        /// Cache for the game context's state that shares this Prefix; the getter refetches it when
        /// Prefix has changed since the cache was filled.
        /// </summary>
        private ScenarioState sourceInGameContext;
        private SaveSystem saveSystem;

        /// <summary>
        /// Each value has a MessagePack key and a Unity serialized backing field, so the same state
        /// round-trips through save data and through inspector assets.
        /// </summary>
        [Key(0)] [field: SerializeField] public string Prefix { get; set; }

        [Key(1)] [field: SerializeField] public string Route { get; set; }

        [Key(2)] [field: SerializeField] public int Chapter { get; set; }

        [Key(3)] [field: SerializeField] public int Phase { get; set; }

        [IgnoreMember] public IObservable<ScenarioState> OnValueChanged => onValueChanged;

        private readonly Subject<ScenarioState> onValueChanged = new Subject<ScenarioState>();

        [SerializationConstructor]
        public ScenarioState(string prefix, string route, int chapter, int phase)
        {
            Prefix = prefix;
            Route = route;
            Chapter = chapter;
            Phase = phase;
        }

        /// <summary>
        /// Starting values for a new scenario: route "A", chapter 1, phase 0.
        /// </summary>
        public ScenarioState(string prefix)
        {
            Prefix = prefix;
            Route = "A";
            Chapter = 1;
            Phase = 0;
        }

        /// <summary>
        /// Copies values rather than swapping references, so holders of this instance, such as the
        /// store's lists, keep it and subscribers receive this same object.
        /// </summary>
        public void SetValue(ScenarioState newValue)
        {
            Prefix = newValue.Prefix;
            Route = newValue.Route;
            Chapter = newValue.Chapter;
            Phase = newValue.Phase;
            onValueChanged.OnNext(this);
        }

        [IgnoreMember]
        public ScenarioState SourceInGameContext
        {
            get
            {
                if (sourceInGameContext == null || sourceInGameContext.Prefix != Prefix)
                {
                    ScenarioState source = SaveSystem.GameContext.ScenarioStates.GetState(Prefix);
                    // Equals is reference equality here, so this throws only when this instance is
                    // itself the one stored in the game context, which could never be compared
                    // against its own source.
                    if (source.Equals(this))
                        throw new InvalidOperationException("GameContextに含まれているScenarioState" +
                                                            "のSourceを取得することはできません。");
                    sourceInGameContext = source;
                }

                return sourceInGameContext;
            }
        }

        [IgnoreMember]
        public SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null) saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                return saveSystem;
            }
        }

        /// <summary>
        /// True when the game context's progress for this prefix has reached or passed this state.
        /// This relies on the comparison operators, so it throws if the routes differ within the
        /// same chapter.
        /// </summary>
        public bool IsAchieved()
        {
            if (SourceInGameContext == null) throw new NullReferenceException();
            return this <= SourceInGameContext;
        }

        public override string ToString()
        {
            // Phase is padded to four digits, so prefix "MS", route "A", chapter 1, phase 3 prints
            // as "MS-A-c1-p0003", which Parse reads back.
            return $"{Prefix}-{Route}-c{Chapter}-p{Phase:0000}";
        }


        /// <summary>
        /// Needs exactly three '-' separators, so a prefix or route containing '-' cannot be
        /// parsed. Chapter and phase must start with 'c' and 'p'; an empty part fails on index
        /// access rather than with FormatException.
        /// </summary>
        public static ScenarioState Parse(string text)
        {
            int offset = 0;
            string prefix = null;
            string route = null;
            string chapter = null;
            int delimited = text.IndexOf('-', offset);
            if (delimited == -1) throw new FormatException();
            prefix = text[offset..delimited];
            offset = delimited + 1;
            delimited = text.IndexOf('-', offset);
            if (delimited == -1) throw new FormatException();
            route = text[offset..delimited];
            offset = delimited + 1;
            delimited = text.IndexOf('-', offset);
            if (delimited == -1) throw new FormatException();
            chapter = text[offset..delimited];
            offset = delimited + 1;
            delimited = text.IndexOf('-', offset);
            if (delimited != -1) throw new FormatException();
            string phase = text[offset..];
            if (chapter[0] != 'c') throw new FormatException();
            int chapterNumber = int.Parse(chapter[1..]);
            if (phase[0] != 'p') throw new FormatException();
            int phaseNumber = int.Parse(phase[1..]);

            return new ScenarioState(prefix, route, chapterNumber, phaseNumber);
        }

        /// <summary>
        /// Turns every exception from Parse, including index and overflow errors, into a false
        /// result.
        /// </summary>
        public static bool TryParse(string text, out ScenarioState result)
        {
            try
            {
                result = Parse(text);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Chapter decides first, even across routes; routes must match only when the chapters are
        /// equal. Example: A-c2-p5 &lt; B-c3-p0 is true, but A-c2-p5 &lt; B-c2-p0 throws. Either
        /// operand being null gives false.
        /// </summary>
        public static bool operator <(ScenarioState a, ScenarioState b)
        {
            if (a == null || b == null) return false;
            if (a.Prefix != b.Prefix)
                throw new ArgumentException("Prefixの異なるScenarioは比較できません。");
            if (a.Chapter != b.Chapter) return a.Chapter < b.Chapter;
            if (a.Route != b.Route)
                throw new ArgumentException("Routeの異なるScenarioはChapterで比較できますが、" +
                                            "Phaseで比較できません。");
            if (a.Phase == b.Phase) return false;
            return a.Phase < b.Phase;
        }

        public static bool operator >(ScenarioState a, ScenarioState b)
        {
            if (a == null || b == null) return false;

            if (a.Prefix != b.Prefix)
                throw new ArgumentException("Prefixの異なるScenarioは比較できません。");
            if (a.Chapter != b.Chapter) return a.Chapter > b.Chapter;
            if (a.Route != b.Route)
                throw new ArgumentException("Routeの異なるScenarioはChapterで比較できますが、" +
                                            "Phaseで比較できません。");
            if (a.Phase == b.Phase) return false;
            return a.Phase > b.Phase;
        }

        /// <summary>
        /// Value equality on all four fields, unlike Equals and GetHashCode, which stay reference
        /// based.
        /// </summary>
        public static bool operator ==(ScenarioState a, ScenarioState b)
        {
            if (a is null && b is null) return true;
            if (a is null || b is null) return false;

            return a.Prefix == b.Prefix && a.Route == b.Route && a.Chapter == b.Chapter && a.Phase == b.Phase;
        }

        public static bool operator !=(ScenarioState a, ScenarioState b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Built from == and &lt;, so it inherits the throwing cases of &lt; when chapters match
        /// and routes differ.
        /// </summary>
        public static bool operator <=(ScenarioState a, ScenarioState b)
        {
            return a == b || a < b;
        }

        public static bool operator >=(ScenarioState a, ScenarioState b)
        {
            return a == b || a > b;
        }

        /// <summary>
        /// Kept reference based, so Equals and == can disagree; SourceInGameContext depends on that
        /// to detect the same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    
    /// <summary>
    /// A total order that never throws: nulls sort first, then order is by ordinal prefix, chapter,
    /// ordinal route and phase. States with different routes in the same chapter are ordered by
    /// route name here, where the &lt; operator would throw.
    /// </summary>
    public class ScenarioStateComparer : IComparer<ScenarioState>
    {
        public int Compare(ScenarioState x, ScenarioState y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (ReferenceEquals(y, null)) return 1;
            if (ReferenceEquals(x, null)) return -1;
            int prefixComparison = string.Compare(x.Prefix, y.Prefix, StringComparison.Ordinal);
            if (prefixComparison != 0) return prefixComparison;
            int chapterComparison = x.Chapter.CompareTo(y.Chapter);
            if (chapterComparison != 0) return chapterComparison;
            int routeComparison = string.Compare(x.Route, y.Route, StringComparison.Ordinal);
            if (routeComparison != 0) return routeComparison;
            return x.Phase.CompareTo(y.Phase);
        }
    }

    [CreateAssetMenu(fileName = "ScenarioStateDefinition", menuName = "JalneNix/Scenario State Definition")]
    public class ScenarioStateDefinition : ScriptableObject
    {
        /// <summary>
        /// Set from the inspector or replaced wholesale by SetEntries, which stores the passed
        /// array without copying it.
        /// </summary>
        [SerializeField] private ScenarioStateDefinitionPhaseEntry[] phases;

        public IEnumerable<ScenarioStateDefinitionPhaseEntry> Phases => phases;

        public void SetEntries(ScenarioStateDefinitionPhaseEntry[] entries)
        {
            phases = entries;
        }
    }

    [Serializable]
    public class ScenarioStateDefinitionPhaseEntry
    {
        [SerializeField] private ScenarioState state;
        [SerializeField] private string description;

        public ScenarioState State => state;

        public string Description
        {
            get => description;
            set => description = value;
        }

        public ScenarioStateDefinitionPhaseEntry(ScenarioState state, string description)
        {
            this.state = state;
            this.description = description;
        }
    }

    public class ScenarioStateSelectorAttribute : PropertyAttribute
    {
    }

    [MessagePackObject]
    public class ScenarioStateStore
    {
        public static string MainScenarioPrefix => "MS";

        /// <summary>
        /// The main scenario is a separate field and is never kept in SubScenarios; RegisterState
        /// refuses its prefix.
        /// </summary>
        [Key(0)] public ScenarioState MainScenario { get; set; } = new ScenarioState(MainScenarioPrefix, "A", 1, 0);

        [Key(1)] public List<ScenarioState> SubScenarios { get; set; } = new List<ScenarioState>();

        [IgnoreMember]
        public IEnumerable<ScenarioState> ScenarioStates =>
            Enumerable.Repeat(MainScenario, 1).Concat(SubScenarios);

        /// <summary>
        /// Reading can change the store: an unknown sub prefix creates a default state (route "A",
        /// chapter 1, phase 0), adds it and returns it.
        /// </summary>
        public ScenarioState GetState(string prefix)
        {
            if (prefix == MainScenarioPrefix) return MainScenario;

            ScenarioState state = SubScenarios.FirstOrDefault(s => s.Prefix == prefix);
            if (state == null)
            {
                state = new ScenarioState(prefix);
                SubScenarios.Add(state);
            }

            return state;
        }

        /// <summary>
        /// Throws rather than replacing an existing entry, so each prefix appears at most once
        /// among the sub scenarios.
        /// </summary>
        public void RegisterState(ScenarioState state)
        {
            if (state.Prefix == MainScenarioPrefix)
                throw new InvalidOperationException(
                    $"メインシナリオのPrefix \"{MainScenarioPrefix}\" のScenarioStateを登録することはできません。");

            if (SubScenarios.Any(s => s.Prefix == state.Prefix))
                throw new InvalidOperationException("prefixが同じScenarioStateが既に登録されています。");

            SubScenarios.Add(state);
        }
    }

    public class SaveUnitLoading : MonoBehaviour
    {
        [SerializeField] private UIFade fade;
        [SerializeField] private AssetReferenceGameObject MainSystemPrefab;

        /// <summary>
        /// Slot that later saves should target; set after a reserved slot loads or after a new
        /// game's first auto save.
        /// </summary>
        public static SaveSlot LatestActiveSaveSlot { get; private set; }

        public static void SetActiveSaveSlot(SaveSlot slot)
        {
            LatestActiveSaveSlot = slot;
        }

        /// <summary>
        /// Static, so it must be set before this scene loads; it is read once in SetupMainSystem
        /// and left as is afterwards.
        /// </summary>
        private static SaveSlot ReservedSaveSlot { get; set; }

        public static void ReserveSaveSlotToLoad(SaveSlot slot)
        {
            ReservedSaveSlot = slot;
        }

        private void Start()
        {
            // Fire-and-forget: Start returns at once, and exceptions from the setup are not passed
            // back through Start.
            SetupMainSystem().Forget();
        }

        private async UniTask SetupMainSystem()
        {
            await fade.FadeIn(2f, UpdateMode.Unscaled);

            SaveUnit saveUnit;
            if (ReservedSaveSlot != null)
            {
                // A reserved slot without a header was never saved, so there is nothing to load
                // and the Title scene is opened instead.
                if (ReservedSaveSlot.Header == null)
                {
                    Debug.LogWarning("[SaveUnitLoading] SaveSlot to load is not specified.");
                    SceneManager.LoadScene("Title");
                    return;
                }

                saveUnit = await SaveUnitIO.LoadAsync(ReservedSaveSlot);
                SetActiveSaveSlot(ReservedSaveSlot);
            }
            else
            {
                // With no reservation a new game starts, and it is written straight away to an
                // auto slot, which may replace the oldest auto save.
                saveUnit = SaveUnit.CreateNewSaveUnit();

                SaveSlot autoSaveSlot = SaveUnitIO.GetAutoSaveSlot();
                await SaveUnitIO.SaveAsync(saveUnit, autoSaveSlot);

                SetActiveSaveSlot(autoSaveSlot);
            }

            MainSystem main =
                Instantiate(await Addressables.LoadAssetAsync<GameObject>(MainSystemPrefab)).GetComponent<MainSystem>();
            // The yield gives the new instance a frame so its Awake has run before Initialize is
            // called.
            await UniTask.Yield(); // wait Awake

            await main.Initialize(saveUnit);

            await fade.FadeOut(2f, UpdateMode.Unscaled);
            // Unloads this loading scene last, after the main system is running and the second
            // fade has finished.
            await SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("SaveUnitLoading"));
        }

        private void Update()
        {
        }
    }

    [CreateAssetMenu(fileName = "ShinenData", menuName = "JalneNix/ShinenData")]
    public class ShinenData : ScriptableObject
    {
        [SerializeField] private ShinenCategoryInfo[] categories;
        public IEnumerable<ShinenCategoryInfo> Categories => categories;
        /// <summary>
        /// Flattens all categories' lists in category order into one sequence of entries.
        /// </summary>
        public IEnumerable<ShinenInfo> Shinens => categories.SelectMany(c => c.shinens);
    }

    [Serializable]
    public class ShinenInfo
    {
        [SerializeField] public string id;
        [SerializeField] public LocalizedString title;
        [SerializeField] public LocalizedString location;
        [SerializeField] public ShinenDate date;
        [SerializeField] public AssetReferenceEventScriptAsset eventScript;
    }

    [Serializable]
    public class ShinenDate
    {
        [SerializeField] public int year = 2000;
        [SerializeField] public int month = 1;
        [SerializeField] public int day = 1;
    }

    [Serializable]
    public class ShinenCategoryInfo
    {
        [SerializeField] public string id;
        [SerializeField] public LocalizedString title;
        [SerializeField] [Malee.List.Reorderable] public ShinenInfoList shinens;

        [Serializable]
        public class ShinenInfoList : Malee.List.ReorderableArray<ShinenInfo>
        {
        }
    }
}
