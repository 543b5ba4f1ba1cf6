/*
 * Loads and unloads Unity scenes as areas around one primary area, using an AreaLayout to choose
 * which areas load with it and which follow later. SetPrimaryAreaAsync cancels any earlier
 * request, waits for a running one to stop, then loads, activates and initializes the primary and
 * its essential areas before OnPrimaryAreaReady fires. A background pass then unloads entries no
 * longer needed and brings optional areas to Ready one by one. Each area is a nested AreaEntry
 * stepping through Unloaded, WaitForActivation, Loaded and Ready, loaded from built-in scenes or
 * Addressables. A debug page lists areas and states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Skeu.Utilities;
using Cysharp.Threading.Tasks;
using JalneNix.Environment;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace JalneNix
{
    /// <summary>
    /// The entry cache in InternalAreaEntries is shared by every request, so one entry per layout
    /// node (or per unregistered name) is reused across primary changes instead of being recreated.
    /// </summary>
    public class AreaSystem : ISubsystem, IDebugMenuPage, ILoggerSubject
    {
        /// <summary>
        /// The layout is fixed for the system's lifetime; every lookup by area name goes through
        /// Layout.Areas.
        /// </summary>
        public AreaSystem(AreaLayout layout)
        {
            Layout = layout;
        }

        private AreaLayout Layout { get; }
        /// <summary>
        /// Set at the start of InternalLoadEssentialAreas, before its scene is loaded, so Primary
        /// can name an area that is not Ready yet.
        /// </summary>
        private AreaEntry InternalPrimary { get; set; }
        public AreaEntry Primary => InternalPrimary;
        /// <summary>
        /// Rebuilt on every primary change from the areas the layout reports for the primary
        /// through GetAllAreaDependingOn; all of them are loaded and initialized before
        /// OnPrimaryAreaReady fires.
        /// </summary>
        private List<AreaEntry> InternalEssential { get; } = new List<AreaEntry>();
        public IReadOnlyList<AreaEntry> Essential => InternalEssential;
        /// <summary>
        /// Second ring: areas reported for each essential area, minus the primary and the
        /// essentials. Duplicates are not removed, so an area reached from two essentials appears
        /// twice; the optional loop still handles it because it picks entries by state.
        /// </summary>
        private List<AreaEntry> InternalOptional { get; } = new List<AreaEntry>();
        public IReadOnlyList<AreaEntry> Optional => InternalOptional;
        /// <summary>
        /// Every entry created so far, loaded or not; this class only adds to it, and
        /// PrepareOptionalAreas unloads the ones outside the primary, essential and optional lists.
        /// </summary>
        private List<AreaEntry> InternalAreaEntries { get; } = new List<AreaEntry>();
        public IReadOnlyList<AreaEntry> AreaEntries => InternalAreaEntries;
        /// <summary>
        /// Belongs to the newest request; a new SetPrimaryAreaAsync call cancels the previous one
        /// through it, so only the latest request runs its optional pass to the end.
        /// </summary>
        private CancellationTokenSource CancelLatestTask { get; set; }
        /// <summary>
        /// True from when a request starts loading essentials until its optional pass ends or its
        /// essential step throws; later requests poll it once per frame before starting.
        /// </summary>
        private bool isTaskRunning;

        public string LoggerName => "AreaSystem";

        /// <summary>
        /// Emits once per successful primary change, after the primary and its essentials are
        /// initialized and the primary's environment has been applied.
        /// </summary>
        private readonly Subject<AreaEntry> onPrimaryAreaReadySubject = new Subject<AreaEntry>();
        public IObservable<AreaEntry> OnPrimaryAreaReady => onPrimaryAreaReadySubject;

        /// <summary>
        /// Forward order of an entry's life: loading stops at WaitForActivation with the scene held
        /// back, activation moves it to Loaded, AreaInitializer setup moves it to Ready, and
        /// UnloadAsync returns any state to Unloaded.
        /// </summary>
        public enum AreaState
        {
            Unloaded,
            WaitForActivation,
            Loaded,
            Ready
        }

        /// <summary>
        /// Where an entry's scene came from; it decides which API activates and unloads the scene.
        /// None means this entry has not loaded anything yet, and activation or unloading then
        /// throws.
        /// </summary>
        public enum SceneLoadSourceType
        {
            None,
            Standard,
            Addressable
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

        /// <summary>
        /// Fire-and-forget wrapper: logs failures other than cancellation and rethrows them, and
        /// warns with the number of frames the request spanned, e.g. starting on frame 100 and
        /// finishing on frame 103 logs 3.
        /// </summary>
        public async UniTaskVoid SetPrimaryArea(string areaName)
        {
            int startFrame = Time.frameCount;

            try
            {
                await SetPrimaryAreaAsync(areaName);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogException(ex);

                throw;
            }
            finally
            {
                // Any await that yields makes this nonzero, so the warning fires whenever loading
                // does not finish within the calling frame.
                int delta = (Time.frameCount - startFrame);

                if (delta > 0)
                {
                    ODebug.LogWarning(this, $"Primary area loading freezed {delta} frames");
                }
            }
        }

        public async UniTask SetPrimaryAreaAsync(string areaName)
        {
            // A name missing from the layout still gets an entry, but one with no layout node, so
            // it has no essential or optional areas.
            AreaLayoutNode targetAreaNode = Layout.Areas.FirstOrDefault(a => a.AreaName == areaName);
            AreaEntry primary = targetAreaNode != null
                ? GetAreaEntry(targetAreaNode)
                : GetUnregisteredAreaEntry(areaName);

            ODebug.Log(this, "SetPrimaryAreaAsync() issued for " + areaName);

            // Each call owns its own source; replacing CancelLatestTask right after cancelling the
            // old one means a third call cancels this one, not the first.
            CancellationTokenSource cancelCurrentTask = new CancellationTokenSource();

            CancelLatestTask?.Cancel();
            CancelLatestTask = cancelCurrentTask;

            // Time stays frozen while waiting for the previous task and loading essentials; the
            // session is disposed before the optional pass starts.
            using (new TimeManagerFreezeSession("AreaSystemWaitingForCurrentPreparation"))
            {
                // The previous task is only asked to cancel; it checks its token between steps, so
                // this waits until it reaches a check or finishes and clears isTaskRunning.
                if (isTaskRunning)
                {
                    ODebug.Log(this, "Waiting for the cancellation of previous loading task.");

                    do
                    {
                        await UniTask.Yield();
                    } while (isTaskRunning);
                }

                ODebug.Log(this, "Previous loading task has been finished.");

                // A newer call may have cancelled this one while it waited; in that case it gives
                // up before touching the shared lists.
                if (cancelCurrentTask.Token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // Set here and cleared either in the catch below or in the finally of
                // PrepareOptionalAreas, so one flag covers both phases of a request.
                isTaskRunning = true;

                try
                {
                    await InternalLoadEssentialAreas(primary, cancelCurrentTask.Token);

                    if (cancelCurrentTask.Token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                }
                catch (Exception)
                {
                    // After a failure no optional pass runs to clear the flag, so it is cleared
                    // here to let waiting requests proceed.
                    isTaskRunning = false;
                    throw;
                }
            }

            // Started without awaiting: SetPrimaryAreaAsync completes once essentials are ready,
            // while unloading and optional loading continue in the background holding
            // isTaskRunning.
            PrepareOptionalAreas(cancelCurrentTask.Token).Forget();
        }

        /// <summary>
        /// Second phase of a request: unloads unused entries in parallel, then advances optional
        /// areas one at a time, checking the token after each step so a newer request can take
        /// over.
        /// </summary>
        private async UniTask PrepareOptionalAreas(CancellationToken ct)
        {
            try
            {
                ODebug.Log(this, "(0/2) Unloading unused area...");

                using (var factory = new CompositeUniTaskFactory())
                {
                    // Entries are picked by comparison with the freshly rebuilt lists; entries
                    // already Unloaded return at once from UnloadAsync.
                    foreach ((AreaEntry entry, int _) in InternalAreaEntries.WithIndex())
                    {
                        if (entry != InternalPrimary &&
                            !InternalEssential.Contains(entry) &&
                            !InternalOptional.Contains(entry))
                        {
                            factory.Add(entry.UnloadAsync());
                        }
                    }

                    await factory.WhenAll();
                }

                ODebug.Log(this, "(1/2) Unused area unloaded. Loading optional area...");

                if (ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // Each pass takes the first optional entry not yet Ready and runs only the steps
                // it still needs, so an entry left at WaitForActivation by a cancelled earlier
                // pass resumes from activation.
                while (InternalOptional.Any(a => a.CurrentState != AreaState.Ready))
                {
                    AreaEntry target =
                        InternalOptional.FirstOrDefault(a => a.CurrentState != AreaState.Ready);

                    if (target == null)
                    {
                        break;
                    }

                    if (target.CurrentState == AreaState.Unloaded)
                    {
                        await target.LoadSceneAsync();
                    }

                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    if (target.CurrentState == AreaState.WaitForActivation)
                    {
                        await target.AllowSceneActivationAsync();
                    }

                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    if (target.CurrentState == AreaState.Loaded)
                    {
                        // Passes true as slowInitialization, whereas primary and essential areas
                        // are initialized with false.
                        await target.InitializeAreaAsync(true);
                    }

                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                }

                ODebug.Log(this, $"(2/2) Optional area loaded. ");
            }
            finally
            {
                // Runs on success, cancellation or error, releasing the next waiting request.
                isTaskRunning = false;
            }
        }

        /// <summary>
        /// First phase: rebuilds the primary, essential and optional lists, loads and activates
        /// scenes one by one in that order, then initializes the primary and essentials
        /// concurrently.
        /// </summary>
        private async UniTask InternalLoadEssentialAreas(AreaEntry primary, CancellationToken ct)
        {
            InternalPrimary = primary;
            ODebug.Log(this, "Primary area has been set to " + primary.AreaName);

            // Clearing makes the previous area's entries belong to none of the lists, which is
            // what lets PrepareOptionalAreas unload them afterwards.
            InternalEssential.Clear();
            InternalOptional.Clear();

            if (InternalPrimary.Area != null)
            {
                // For example, if the layout reports B and C for primary A, essentials become [B,
                // C]; if it then reports A and D for B, optional gains only D, since A is the
                // primary.
                InternalEssential.AddRange(Layout
                    .GetAllAreaDependingOn(InternalPrimary.Area)
                    .Select(GetAreaEntry));
            }

            InternalOptional.AddRange(InternalEssential
                .Where(a => a.Area != null)
                .SelectMany(a => Layout
                    .GetAllAreaDependingOn(a.Area))
                .Select(GetAreaEntry)
                .Where(a => a != InternalPrimary && !InternalEssential.Contains(a)));

            ODebug.Log(this, "(0/3) Loading essential area...");

            // Loading and activation run strictly in sequence, scene by scene; only initialization
            // below runs concurrently.
            await InternalPrimary.LoadSceneAsync();
            await InternalPrimary.AllowSceneActivationAsync();

            foreach (AreaEntry essential in InternalEssential)
            {
                await essential.LoadSceneAsync();
                await essential.AllowSceneActivationAsync();
            }

            ODebug.Log(this, $"(2/3) Essential area are loaded.");

            // Checked only after all essential scenes are active, so a cancellation during loading
            // still lets every essential load finish first.
            if (ct.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            using (var factory = new CompositeUniTaskFactory())
            {
                factory.Add(InternalPrimary.InitializeAreaAsync(false));

                foreach (AreaEntry essential in InternalEssential)
                {
                    factory.Add(essential.InitializeAreaAsync(false));
                }

                await factory.WhenAll();
            }

            // Applies the primary's environment, if its initializer has one, before subscribers
            // hear that the area is ready.
            InternalPrimary.SetPrimary(true);
            onPrimaryAreaReadySubject.OnNext(InternalPrimary);
            ODebug.Log(this, "(3/3) Essential area are initialized.");
        }

        /// <summary>
        /// Records a scene loaded outside this system as Loaded from the standard scene source, so
        /// it can later be initialized or unloaded like the others. An existing entry for the node
        /// keeps its current state.
        /// </summary>
        public void AddLoadedScene(string areaName)
        {
            AreaLayoutNode node = Layout.Areas.FirstOrDefault(n => n.AreaName == areaName);

            if (node == null)
            {
                // No lookup by name happens on this path, so calling twice with the same
                // unregistered name adds two entries.
                ODebug.LogWarning(this, "Attempt to add unregistered area: " + areaName);
                AreaEntry unregisteredEntry =
                    AreaEntry.CreateUnregisteredAreaEntry(areaName, AreaState.Loaded, SceneLoadSourceType.Standard);
                InternalAreaEntries.Add(unregisteredEntry);
                return;
            }

            AreaEntry entry = InternalAreaEntries.FirstOrDefault(a => a.Area == node);

            if (entry == null)
            {
                ODebug.Log(this, "New area entry: " + areaName);
                entry = new AreaEntry(node, AreaState.Loaded, SceneLoadSourceType.Standard);
                InternalAreaEntries.Add(entry);
            }
        }

        /// <summary>
        /// Finds or creates the single entry for a layout node, matched by reference; new entries
        /// start Unloaded with source None, which LoadSceneAsync later sets.
        /// </summary>
        private AreaEntry GetAreaEntry(AreaLayoutNode node)
        {
            AreaEntry entry = InternalAreaEntries.FirstOrDefault(a => a.Area == node);

            if (entry == null)
            {
                ODebug.Log(this, "New area entry: " + node.AreaName);
                entry = new AreaEntry(node, AreaState.Unloaded);
                InternalAreaEntries.Add(entry);
            }

            return entry;
        }

        /// <summary>
        /// Unregistered entries are matched by name among entries with no layout node, so repeated
        /// requests for the same unknown name share one entry.
        /// </summary>
        private AreaEntry GetUnregisteredAreaEntry(string areaName)
        {
            AreaEntry entry = InternalAreaEntries.FirstOrDefault(a => a.Area == null && a.AreaName == areaName);

            if (entry == null)
            {
                ODebug.LogWarning(this, "Attempt to add unregistered area: " + areaName);
                entry = AreaEntry.CreateUnregisteredAreaEntry(areaName, AreaState.Unloaded);
                InternalAreaEntries.Add(entry);
            }

            return entry;
        }

        /// <summary>
        /// Searches all entries, registered or not; First throws when no entry has the name, and
        /// the entry itself throws unless it is Ready and idle.
        /// </summary>
        public Transform GetSavePoint(string areaName, string savePointId)
        {
            AreaEntry entry = InternalAreaEntries.First(a => a.AreaName == areaName);
            return entry.GetSavePoint(savePointId);
        }

        #region Debug

        public string DebugMenuPageName => "AreaSystem";

        private string DebugAreaNameToGo { get; set; }

        /// <summary>
        /// Draws a text field for "area/savepoint", buttons for layout areas found in Addressables
        /// or built-in scenes, save-point buttons for the primary, and a listing of entry states
        /// and the three lists.
        /// </summary>
        public void OnDebugMenuGUI()
        {
            MainSystem main = MainSystem.Instance;

            GUILayout.BeginHorizontal();

            DebugAreaNameToGo = GUILayout.TextField(DebugAreaNameToGo);

            if (GUILayout.Button("Go"))
            {
                // Text before the first slash is the area and the next part the save point, e.g.
                // "Forest/SP2" moves the player to area Forest at SP2.
                string[] elements = DebugAreaNameToGo.Split(new[] { '/' });
                main.MovePlayerToArea(elements[0], elements[1]).Forget();
            }

            GUILayout.EndHorizontal();

            // Buttons stack in vertical groups; after the buttons at i = 4, 9, 14 and so on a new
            // column begins, giving five per column.
            const int columns = 5;

            List<AreaLayoutNode> layoutRegistered = Layout.Areas;
            IEnumerable<string> areasInBuildScene = BuiltinSceneRegistry.GetEntries();

            int i = 0;

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();

            // A key is listed only if it is a string naming a layout area and it locates as a
            // SceneInstance, so non-scene assets stored under the same name are skipped.
            foreach (IResourceLocator locator in Addressables.ResourceLocators)
            {
                foreach (object key in locator.Keys)
                {
                    if (!(key is string keyStr))
                    {
                        continue;
                    }

                    if (layoutRegistered.Any(n => n.AreaName == keyStr) &&
                        locator.Locate(key, typeof(SceneInstance), out IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation> _))
                    {
                        if (GUILayout.Button(keyStr))
                        {
                            main.MovePlayerToArea(keyStr, "SP0").Forget();
                        }

                        if (i % columns == columns - 1)
                        {
                            GUILayout.EndVertical();
                            GUILayout.BeginVertical();
                        }

                        i++;
                    }
                }
            }

            // Built-in scenes share the counter i, so their buttons continue the column layout
            // after the Addressable ones; a scene found in both sources gets two buttons.
            foreach (string name in areasInBuildScene.Where(e => layoutRegistered.Any(n => n.AreaName == e)))
            {
                if (GUILayout.Button(name))
                {
                    main.MovePlayerToArea(name, "SP0").Forget();
                }

                if (i % columns == columns - 1)
                {
                    GUILayout.EndVertical();
                    GUILayout.BeginVertical();
                }

                i++;
            }

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.Label("Primary Area " + Primary?.AreaName);

            // Initializer is a Unity object, so this truth test also fails when the component has
            // been destroyed.
            if (InternalPrimary != null && InternalPrimary.Initializer)
            {
                foreach (GameObject savepoint in InternalPrimary.Initializer.SavePoints)
                {
                    if (GUILayout.Button(savepoint.name))
                    {
                        main.MovePlayerToArea(Primary.AreaName, savepoint.name).Forget();
                    }
                }
            }

            // Fetches the registered AreaSystem from SubsystemManager instead of using this
            // instance.
            AreaSystem area = SubsystemManager.GetSystem<AreaSystem>();

            if (area != null)
            {
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();

                GUILayout.Label("Loaded Areas");

                // Saved and restored after the list so later debug GUI is not tinted by the state
                // colours.
                Color defColor = GUI.contentColor;

                foreach (AreaEntry areaEntry in area.AreaEntries)
                {
                    switch (areaEntry.CurrentState)
                    {
                        case AreaState.Unloaded:
                            GUI.contentColor = new Color(0.8f, 0.8f, 0.8f);
                            break;
                        case AreaState.WaitForActivation:
                            GUI.contentColor = Color.red;
                            break;
                        case AreaState.Loaded:
                            GUI.contentColor = new Color(0.8f, 1.0f, 0.5f);
                            break;
                        case AreaState.Ready:
                            GUI.contentColor = Color.green;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    string stateText = "";

                    // A differing NextState means the entry is mid-transition, shown for example
                    // as "Unloaded -> WaitForActivation".
                    if (areaEntry.CurrentState == areaEntry.NextState)
                    {
                        stateText = areaEntry.CurrentState.ToString();
                    }
                    else
                    {
                        stateText = $"{areaEntry.CurrentState.ToString()} -> {areaEntry.NextState.ToString()}";
                    }

                    GUILayout.Label(areaEntry.AreaName + " (" + stateText + ")");
                }

                GUI.contentColor = defColor;

                GUILayout.EndVertical();
                GUILayout.BeginVertical();

                GUILayout.Label("Primary: " + area.Primary?.AreaName);

                GUILayout.Label("Essential:");

                foreach (AreaEntry e in area.Essential)
                {
                    GUILayout.Label("  " + e.AreaName);
                }

                GUILayout.Label("Optional:");

                foreach (AreaEntry e in area.Optional)
                {
                    GUILayout.Label("  " + e.AreaName);
                }

                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
        }

        #endregion

        /// <summary>
        /// One area's scene and lifecycle. Each step method does nothing unless the entry is in the
        /// state that step starts from, throws if a transition is already running, sets NextState
        /// first and copies it to CurrentState on completion, so IsBusy stays true for the
        /// duration.
        /// </summary>
        public class AreaEntry : ILoggerSubject
        {
            /// <summary>
            /// The source stays None until LoadSceneAsync picks one, unless the caller already
            /// knows how the scene was loaded.
            /// </summary>
            public AreaEntry(AreaLayoutNode area, AreaState currentState,
                SceneLoadSourceType sceneLoadSource = SceneLoadSourceType.None)
            {
                Area = area;
                CurrentState = currentState;
                NextState = currentState;
                SceneLoadSource = sceneLoadSource;
            }

            /// <summary>
            /// Entry with no layout node: AreaName comes from the given name and Area stays null,
            /// which SetPrimaryAreaAsync treats as an area with no dependencies.
            /// </summary>
            public static AreaEntry CreateUnregisteredAreaEntry(string areaName, AreaState currentState,
                SceneLoadSourceType sceneLoadSource = SceneLoadSourceType.None)
            {
                return new AreaEntry(areaName, currentState, sceneLoadSource);
            }

            private AreaEntry(string areaName, AreaState currentState,
                SceneLoadSourceType sceneLoadSource = SceneLoadSourceType.None)
            {
                unregisteredAreaName = areaName;
                CurrentState = currentState;
                NextState = currentState;
                SceneLoadSource = sceneLoadSource;
            }

            public AreaLayoutNode Area { get; }
            /// <summary>
            /// The layout node's name wins; the stored name is used only when Area is null.
            /// </summary>
            public string AreaName => Area?.AreaName ?? unregisteredAreaName;
            public AreaState CurrentState { get; private set; }
            public AreaState NextState { get; private set; }
            public bool IsBusy => CurrentState != NextState;
            public AreaInitializer Initializer { get; private set; }
            private SceneLoadSourceType SceneLoadSource { get; set; }

            /// <summary>
            /// Reused buffer for GetRootGameObjects, which fills the given list, so each poll
            /// avoids a new allocation.
            /// </summary>
            private readonly List<GameObject> tempGameObjects = new List<GameObject>();

            private string unregisteredAreaName;
            /// <summary>
            /// Held between loading and activation, then set to null once activation completes.
            /// </summary>
            private AsyncOperation standardSceneLoadOperation;
            private AsyncOperationHandle<SceneInstance> addressableSceneLoadOperation;

            /// <summary>
            /// Starts an additive load with activation held back and returns once the scene waits
            /// for activation. A name present among built-in scenes is always loaded from there,
            /// even if Addressables also has it.
            /// </summary>
            public async UniTask LoadSceneAsync()
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("This AreaEntry is busy.");
                }

                if (CurrentState != AreaState.Unloaded)
                {
                    return;
                }

                ODebug.Log(this, $"Load scene {AreaName}");

                NextState = AreaState.WaitForActivation;

                try
                {
                    if (BuiltinSceneRegistry.Contains(AreaName))
                    {
                        ODebug.Log(this, $"Loading scene from streamed...");

                        SceneLoadSource = SceneLoadSourceType.Standard;

                        AsyncOperation op = SceneManager.LoadSceneAsync(AreaName, LoadSceneMode.Additive);

                        op.allowSceneActivation = false;

                        // With allowSceneActivation false, Unity's progress stops at 0.9 until
                        // activation is allowed, so reaching 0.9 means the scene data is loaded.
                        while (op.progress < 0.9f)
                        {
                            await UniTask.Yield();
                        }

                        ODebug.Log(this, $"Loaded.");
                        standardSceneLoadOperation = op;
                    }
                    else
                    {
                        ODebug.Log(this, $"Loading scene from addressables...");

                        SceneLoadSource = SceneLoadSourceType.Addressable;

                        // The false argument keeps the scene from activating on load, matching the
                        // held-back standard path.
                        AsyncOperationHandle<SceneInstance> op =
                            Addressables.LoadSceneAsync(AreaName, LoadSceneMode.Additive, false);

                        // Stored before the await so the handle is kept for activation and
                        // unloading.
                        addressableSceneLoadOperation = op;

                        await op;

                        ODebug.Log(this, $"Loaded. Status: {op.Status}");
                    }
                }
                catch (Exception)
                {
                    // On failure the entry goes back to its old state and stops being busy, so a
                    // later call can retry.
                    NextState = CurrentState;
                    throw;
                }

                CurrentState = NextState;
            }

            /// <summary>
            /// Lets a held-back scene finish activating; afterwards the scene's objects exist and
            /// the entry is Loaded.
            /// </summary>
            public async UniTask AllowSceneActivationAsync()
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("This AreaEntry is busy.");
                }

                if (CurrentState != AreaState.WaitForActivation)
                {
                    return;
                }

                ODebug.Log(this,
                    $"Activate scene {AreaName}. Source: {SceneLoadSource}");

                if (SceneLoadSource == SceneLoadSourceType.None)
                {
                    throw new InvalidOperationException("SceneLoadSource is None.");
                }

                NextState = AreaState.Loaded;

                switch (SceneLoadSource)
                {
                    case SceneLoadSourceType.Standard:
                        if (standardSceneLoadOperation == null)
                        {
                            throw new InvalidOperationException(
                                "There is no ongoing operation for SceneLoadSourceType.Standard.");
                        }

                        // Releasing the hold lets the load complete; awaiting the operation then
                        // waits for activation to finish.
                        standardSceneLoadOperation.allowSceneActivation = true;
                        await standardSceneLoadOperation;
                        standardSceneLoadOperation = null;
                        break;
                    case SceneLoadSourceType.Addressable:
                        if (!addressableSceneLoadOperation.IsValid())
                        {
                            throw new InvalidOperationException(
                                "There is no ongoing operation for SceneLoadSourceType.Addressables.");
                        }

                        // The handle itself is kept after activation because UnloadAsync passes it
                        // to Addressables.UnloadSceneAsync.
                        await addressableSceneLoadOperation.Result.ActivateAsync();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                CurrentState = NextState;
            }

            /// <summary>
            /// Waits for the scene's AreaRoot, then runs its AreaInitializer if one exists; the
            /// flag is passed straight to InitializeAsync.
            /// </summary>
            public async UniTask InitializeAreaAsync(bool slowInitialization)
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("This AreaEntry is busy.");
                }

                if (CurrentState != AreaState.Loaded)
                {
                    return;
                }

                ODebug.Log(this, $"Initialize area {AreaName}");
                NextState = AreaState.Ready;

                GameObject areaRoot = null;

                // Polls every frame until the scene has a root object named "AreaRoot" or has
                // finished loading without one.
                while (true)
                {
                    Scene scene = SceneManager.GetSceneByName(AreaName);
                    scene.GetRootGameObjects(tempGameObjects);
                    areaRoot = tempGameObjects.FirstOrDefault(go => go.name == "AreaRoot");

                    if (areaRoot != null || scene.isLoaded)
                    {
                        break;
                    }

                    await UniTask.Yield();
                }

                // With no AreaRoot or AreaInitializer the area still becomes Ready, but Initializer
                // stays null.
                Initializer = areaRoot ? areaRoot.GetComponentInChildren<AreaInitializer>() : null;

                if (Initializer)
                {
                    await Initializer.InitializeAsync(slowInitialization);
                }

                CurrentState = NextState;
            }

            /// <summary>
            /// Only warns when the area is not Ready; with setEnvironment it hands the
            /// initializer's environment to EnvironmentManager, and otherwise does nothing.
            /// </summary>
            public void SetPrimary(bool setEnvironment = false)
            {
                if (CurrentState != AreaState.Ready)
                {
                    ODebug.LogWarning(this, $"The area is not ready.");
                }

                if (setEnvironment)
                {
                    if (Initializer && Initializer.Environment)
                    {
                        EnvironmentManager environmentManager = SubsystemManager.GetSystem<EnvironmentManager>();
                        environmentManager.SetEnvironment(Initializer.Environment);
                    }
                }
            }

            /// <summary>
            /// Returns an entry from any state to Unloaded: a Ready area is deinitialized first, a
            /// held-back scene is activated first, a Loaded one goes straight to unloading through
            /// the API matching its source.
            /// </summary>
            public async UniTask UnloadAsync()
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("This AreaEntry is busy.");
                }

                if (AreaState.Unloaded == CurrentState)
                {
                    return;
                }

                ODebug.Log(this, $"Unload area {AreaName}");
                NextState = AreaState.Unloaded;

                if (CurrentState == AreaState.Ready)
                {
                    // Repeats the AreaRoot wait from InitializeAreaAsync before calling
                    // Deinitialize on the initializer stored at that time.
                    while (true)
                    {
                        Scene scene = SceneManager.GetSceneByName(AreaName);
                        scene.GetRootGameObjects(tempGameObjects);
                        GameObject areaRoot = tempGameObjects.FirstOrDefault(go => go.name == "AreaRoot");

                        if (areaRoot != null || scene.isLoaded)
                        {
                            break;
                        }

                        await UniTask.Yield();
                    }

                    if (Initializer)
                    {
                        await Initializer.Deinitialize().ToUniTask();
                    }
                }
                else if (CurrentState == AreaState.WaitForActivation)
                {
                    // A scene still held at activation is activated here, then unloaded below in
                    // the same way as a loaded one.
                    switch (SceneLoadSource)
                    {
                        case SceneLoadSourceType.None:
                            throw new InvalidOperationException("SceneLoadSource is None.");
                        case SceneLoadSourceType.Standard:
                            standardSceneLoadOperation.allowSceneActivation = true;
                            await standardSceneLoadOperation;
                            standardSceneLoadOperation = null;
                            break;
                        case SceneLoadSourceType.Addressable:
                            await addressableSceneLoadOperation.Result.ActivateAsync();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Compared against default(Scene) to tell whether a scene of that name is present;
                // if not, only a warning is logged and the entry still becomes Unloaded.
                if (SceneManager.GetSceneByName(AreaName) != default(Scene))
                {
                    try
                    {
                        switch (SceneLoadSource)
                        {
                            case SceneLoadSourceType.None:
                                throw new InvalidOperationException("SceneLoadSource is None.");
                            case SceneLoadSourceType.Standard:
                                await SceneManager.UnloadSceneAsync(AreaName);
                                break;
                            case SceneLoadSourceType.Addressable:
                                await Addressables.UnloadSceneAsync(addressableSceneLoadOperation);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception ex)
                    {
                        ODebug.LogWarning(this, $"An exception has occured during unloading a scene {AreaName}");
                        ODebug.LogException(this, ex);
                    }
                }
                else
                {
                    ODebug.LogWarning(this,
                        $"Unloading scene \"{AreaName}\" issued but it doesn't seem to be loaded.");
                }

                // Cleared so SetPrimary and the debug menu stop using an initializer from the
                // unloaded scene.
                Initializer = null;
                CurrentState = NextState;
            }

            public string LoggerName => "AreaEntry (" + AreaName + ")";

            /// <summary>
            /// Finds AreaRoot in the scene again instead of using the stored Initializer; requires
            /// the entry to be Ready and idle, and throws if the root is missing.
            /// </summary>
            public Transform GetSavePoint(string id)
            {
                if (IsBusy)
                {
                    throw new InvalidOperationException("This AreaEntry is busy.");
                }

                if (CurrentState != AreaState.Ready)
                {
                    throw new InvalidOperationException("This AreaEntry is not ready.");
                }

                SceneManager.GetSceneByName(AreaName).GetRootGameObjects(tempGameObjects);
                GameObject areaRoot = tempGameObjects.FirstOrDefault(go => go.name == "AreaRoot");

                if (areaRoot == null)
                {
                    throw new NullReferenceException("AreaRoot was not found.");
                }

                AreaInitializer initializer = areaRoot.GetComponentInChildren<AreaInitializer>();

                return initializer.GetSavePoint(id);
            }
        }
    }
}
