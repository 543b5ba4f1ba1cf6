/*
 * Keeps one persistent game root that registers every subsystem when it wakes, then brings a save
 * into play. Initialize or InitializeAtDebug sets the save unit, loads the save point's area,
 * spawns the player, hands the game context to holders and recenters the camera. Status moves from
 * None through Initializing to Initialized, and callers can wait for it. MovePlayerToArea moves
 * the existing player under save, input and time locks, while Unload disposes subsystems and
 * destroys the object before another scene loads. An IMGUI debug menu lists this object and each
 * subsystem that is a debug page, next to a frame rate counted in Update.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using Cysharp.Threading.Tasks.Linq;
using System;
using System.Linq;
using JalneNix.Audio;
using JalneNix.EventSystem;
using JalneNix.ItemSystem;
using JalneNix.MainSystems.Save;
using JalneNix.UI;
using JalneNix.UI.UIOperation;
using Seldemex.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalneNix
{
    public class MainSystem : MonoBehaviour, IDebugMenuPage, ILoggerSubject
    {
        public string LoggerName => nameof(MainSystem);

        [SerializeField, TypeRestriction(typeof(ISubsystem))]
        private UnityEngine.Object[] subsystems;
        /// <summary>
        /// Only entries that are alive and implement IGameContextHolder receive the loaded game
        /// context in InternalInitialize; the rest are ignored.
        /// </summary>
        [SerializeField] private MonoBehaviour[] GameContextHolder;

        [SerializeField] private AreaLayout areaLayout;
        [SerializeField] private ItemDictionary itemDictionary;

        [SerializeField] private ScenarioStateDefinition scenarioStateDefinition;
        [SerializeField] private ShinenData shinenData;

        [SerializeField] private ItemGet itemGet;
        [SerializeField] private UIWaitingPanel waitingPanel;
        [SerializeField] private HUDManager _HUDManagerInstance;
        [SerializeField] private MainSystemAudioMixerHost _MainSystemAudioMixerHost;
        [SerializeField] private UIOperationManager _UIOperationManagerInstance;
        [SerializeField] private EventScriptPlayer _EventScriptPlayer;

        /// <summary>
        /// Set by the first MainSystem to wake and cleared in Unload, so a MainSystem in the next
        /// scene can claim it.
        /// </summary>
        public static MainSystem Instance { get; private set; }

        /// <summary>
        /// Registration runs first so the first instance claims the singleton and builds
        /// subsystems; AssertSingleton then destroys any later duplicate.
        /// </summary>
        void Awake()
        {
            RegisterAsSingleton();
            AssertSingleton();
        }

        /// <summary>
        /// Returns true when Instance is empty or is this object; otherwise logs, destroys this
        /// object and returns false, which makes both initializers return early.
        /// </summary>
        bool AssertSingleton()
        {
            if (Instance && Instance != this)
            {
                this.LogError("This MainSystem is not registered as singleton.");
                Destroy(gameObject);
                return false;
            }

            return true;
        }

        public void QuitGame() => Application.Quit();

        /// <summary>
        /// Only the first instance survives scene loads and sets up subsystems; a duplicate skips
        /// this block and is removed by AssertSingleton.
        /// </summary>
        void RegisterAsSingleton()
        {
            if (!Instance)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                SetupSubsystems();
            }
        }

        void RemoveSingletonEntry() => Instance = null;

        /// <summary>
        /// The order matters: time is force-unfrozen while the subsystems still exist, the
        /// singleton slot is cleared so the next scene's MainSystem can register, and only then are
        /// subsystems disposed and the object destroyed.
        /// </summary>
        public void Unload()
        {
            SubsystemManager.GetSystem<TimeManager>().ForceUnfreezeGameSequence(true);
            RemoveSingletonEntry();

            FinalizeSubsystems();

            Destroy(gameObject);
        }

        public void BackToTitle()
        {
            UnloadAndLoadScene("Title");
        }

        /// <summary>
        /// When no existing slot shares the latest active slot's id, the active slot itself is
        /// reserved; a null active slot reserves null.
        /// </summary>
        public void Reload()
        {
            // The listed slot carries the header SaveUnitLoading needs; a slot made for saving has none.
            SaveUnitLoading.ReserveSaveSlotToLoad(SaveUnitIO.GetExistingSlots().FirstOrDefault(s => s.Id == SaveUnitLoading.LatestActiveSaveSlot?.Id) ?? SaveUnitLoading.LatestActiveSaveSlot);
            UnloadAndLoadScene("SaveUnitLoading");
        }

        /// <summary>
        /// Unload runs before LoadScene so the outgoing MainSystem has already released Instance
        /// when the new scene's objects wake.
        /// </summary>
        public void UnloadAndLoadScene(string scene)
        {
            Unload();
            SceneManager.LoadScene(scene);
        }

        /// <summary>
        /// Inspector subsystems register first, then the built-in ones are constructed with their
        /// serialized data; InitializeSystems runs only after every one is registered.
        /// </summary>
        void SetupSubsystems()
        {
            this.Log("Setup subsystems start.");
            
            // A null entry, or one that is not an ISubsystem, becomes null through the as cast and
            // is skipped.
            foreach (var subsystem in subsystems.Select(s => s as ISubsystem)) subsystem?.RegisterSystem();

            new SaveSystem(scenarioStateDefinition).RegisterSystem();
            new AreaSystem(areaLayout).RegisterSystem();
            new TimeManager().RegisterSystem();
            new JalneNix.Environment.EnvironmentManager().RegisterSystem();
            new JalneNix.ItemSystem.ItemSystem(itemDictionary, itemGet).RegisterSystem();
            new ScreenManager().RegisterSystem();
            new ShinenSystem(shinenData).RegisterSystem();

            SubsystemManager.InitializeSystems();
            this.Log("Setup subsystems end.");
        }

        void FinalizeSubsystems()
        {
            SubsystemManager.DisposeSystems();
        }


        public HUDManager HUDManagerInstance => _HUDManagerInstance;

        public MainSystemAudioMixerHost MainSystemAudioMixerHost => _MainSystemAudioMixerHost;

        public UIOperationManager UIOperationManagerInstance => _UIOperationManagerInstance;

        public EventScriptPlayer EventScriptPlayer => _EventScriptPlayer;

        /// <summary>
        /// Starts at None and only the two initializers change it, so each MainSystem can be
        /// initialized once.
        /// </summary>
        private ReactiveProperty<MainSystemStatus> status { get; } = new ReactiveProperty<MainSystemStatus>(MainSystemStatus.None);

        public IReadOnlyReactiveProperty<MainSystemStatus> Status => status;

        /// <summary>
        /// Runs the action now if already initialized; otherwise First takes the first Initialized
        /// value and ends the subscription, so the action runs once.
        /// </summary>
        public void InvokeOnInitializedOrImmediatelyIfInitialized(Action a)
        {
            if (Status.Value == MainSystemStatus.Initialized)
            {
                a?.Invoke();
            }
            else
            {
                Status.First(s => s == MainSystemStatus.Initialized).Subscribe(_ => a?.Invoke());
            }
        }
        
        /// <summary>
        /// Debug path: uses the default save unit and records each scene already open in
        /// AreaSystem, in place of a unit loaded from a slot.
        /// </summary>
        public async UniTask InitializeAtDebug(string areaName)
        {
            if(!AssertSingleton()) return;
            this.Log("Debug initialization started");

            // A second call, or one made during Initializing, throws.
            if (status.Value != MainSystemStatus.None)
                throw new InvalidOperationException(
                    $"MainSystem status is {status}. It must be {MainSystemStatus.None}.");
            status.Value = MainSystemStatus.Initializing;
            
            // SuppressCancellationThrow lets initialization go on when the panel animation is
            // cancelled, instead of throwing.
            await waitingPanel.Show(2f).SuppressCancellationThrow();

            SubsystemManager.GetSystem<SaveSystem>().SetSaveUnit(JalneNix.MainSystems.Save.SaveUnit.LoadDefaultSaveUnit());
            this.Log("Debug SaveUnit has been loaded.");
            AreaSystem areaSystem = SubsystemManager.GetSystem<AreaSystem>();
            {
                var count = SceneManager.sceneCount;
                for (int i = 0; i < count; i++)
                {
                    areaSystem.AddLoadedScene(SceneManager.GetSceneAt(i).name);
                }
            }
            
            this.Log("Loaded areas has been added to AreaSystem.");
            
            // Saving stays locked for the whole load, while area, player and context are only
            // partly set; status becomes Initialized before the panel hides.
            using (SaveUnitIO.IsBusyForSavingLocker.Lock())
            {
                await InternalInitialize();
                status.Value = MainSystemStatus.Initialized;
                await waitingPanel.Hide(2f).SuppressCancellationThrow();
            }
        }

        public async UniTask Initialize(JalneNix.MainSystems.Save.SaveUnit loadedSaveUnit)
        {
            if(!AssertSingleton()) return;
            this.Log("Standard initialization started");

            if (status.Value != MainSystemStatus.None)
                throw new InvalidOperationException(
                    $"MainSystem status is {status}. It must be {MainSystemStatus.None}.");
            status.Value = MainSystemStatus.Initializing;
            
            await waitingPanel.Show(2f).SuppressCancellationThrow();

            // The unit reaches SaveSystem before the null check; a null unit quits the application
            // with exit code 1 and leaves status at Initializing.
            SubsystemManager.GetSystem<SaveSystem>().SetSaveUnit(loadedSaveUnit);

            if (loadedSaveUnit == null)
            {
                Application.Quit(1);
                return;
            }

            this.Log("SaveUnit has been loaded.");

            using (SaveUnitIO.IsBusyForSavingLocker.Lock())
            {
                await InternalInitialize();

                status.Value = MainSystemStatus.Initialized;
                await waitingPanel.Hide(2f).SuppressCancellationThrow();
            }
        }

        /// <summary>
        /// Shared by both initializers and expects SaveSystem to already hold a save unit. The
        /// freeze session keeps time frozen for the whole method and is disposed at the end, also
        /// when an await throws.
        /// </summary>
        public async UniTask InternalInitialize()
        {
            this.Log("Common initialization process");
            var areaSystem = SubsystemManager.GetSystem<AreaSystem>();
            var playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            var cameraSystem = SubsystemManager.GetSystem<CameraManager>();
            
            using var sessionCancellation = new TimeManagerFreezeSession("MainSystemInitialization");

            var saveUnit = SubsystemManager.GetSystem<SaveSystem>().Current;
            // SavingPoint must hold exactly one slash, e.g. "Forest/Entrance" gives area "Forest"
            // and point "Entrance"; no slash or more than one throws.
            var savePointElements = saveUnit.GameContext.s_PlayerInfo.SavingPoint.Split('/');
            if (savePointElements.Length != 2) throw new Exception();

            string areaName = savePointElements[0];
            string savePointName = savePointElements[1];

            // The area has to finish loading before its save point can be looked up and the player
            // spawned there.
            await areaSystem.SetPrimaryAreaAsync(areaName);

            this.Log("Area has been loaded.");
        
            var savePoint = areaSystem.GetSavePoint(areaName, savePointName);

            await playerSystem.SpawnPlayer(savePoint);
        
            this.Log("Player has been spawned.");

            foreach (MonoBehaviour holder in GameContextHolder)
            {
                // The Unity bool check skips destroyed or unassigned entries.
                if (holder && holder is IGameContextHolder gameContextHolder)
                {
                    gameContextHolder.CurrentContext = saveUnit.GameContext;
                }
            }
            
            //Camera recenter
            cameraSystem.Recenter();

            this.Log("Common initialization process end.");
        }

        /// <summary>
        /// Locks nest as saving, then player operation, then time freeze and area entering. The
        /// inner ones end before the panel hides, so time runs and the player regains control while
        /// the panel fades, and saving stays blocked until it is gone.
        /// </summary>
        public async UniTask MovePlayerToArea(string areaName, string savePointName)
        {
            this.Log($"MovePlayerToArea() (0/7) issued: {areaName}/{savePointName}");
            var    areaSystem  = SubsystemManager.GetSystem<AreaSystem>();
            var    playerSystem  = SubsystemManager.GetSystem<PlayerSystem>();
            var    cameraSystem  = SubsystemManager.GetSystem<CameraManager>();
            using (SaveUnitIO.IsBusyForSavingLocker.Lock())
            {
                using (playerSystem.CurrentPlayerSubject.PlayerOperationLocker.Lock())
                {
                    this.Log("MovePlayerToArea() (1/7) PlayerOperation locked.");
                    // These panel waits are not wrapped in SuppressCancellationThrow, so a
                    // cancellation propagates and the using blocks release their locks.
                    await waitingPanel.Show(4f);
                    this.Log("MovePlayerToArea() (2/7) WaitingPanel has been shown.");
                    using (new TimeManagerFreezeSession("MovePlayerToArea"))
                    {
                        using (playerSystem.AreaEnteringLocker.Lock())
                        {
                            this.Log("MovePlayerToArea() (3/7) TimeManager locked.");
                            await areaSystem.SetPrimaryAreaAsync(areaName);
                            this.Log("MovePlayerToArea() (4/7) Area loaded.");
                            
                            var point = areaSystem.GetSavePoint(areaName, savePointName);

                            // Only x and y come from the save point; z is always set to -1.5.
                            playerSystem.Yokaze.transform.position = new Vector3(point.position.x, point.position.y, -1.5f);

                            cameraSystem.Recenter();
                            this.Log("MovePlayerToArea() (5/7) Position prepared.");
                        }
                    }
                    this.Log("MovePlayerToArea() (6/7) TimeManager unlocked.");
                }

                await waitingPanel.Hide(2f);
                this.Log("MovePlayerToArea() (7/7) WaitingPanel has been hidden.");
            }
        }

        /// <summary>
        /// Frame rate state: frames counted since frameRatePrevTime, and the last computed figure
        /// shown by the debug menu.
        /// </summary>
        int frameRateFrameCount;
        float frameRatePrevTime;
        int measuredFrameRate;
        bool isDebugMenuCollapsed = false;

        /// <summary>
        /// Every 0.5 s of unscaled real time, FPS = frames / elapsed, e.g. 31 frames over 0.52 s
        /// gives round(59.6) = 60, and the counter restarts.
        /// </summary>
        void Update()
        {
            frameRateFrameCount++;
            var deltaTimeFromMeasured =
                Time.realtimeSinceStartup - frameRatePrevTime; // Note: Got unexpected value if Time.deltaTime is used.
            if (deltaTimeFromMeasured >= 0.5f)
            {
                measuredFrameRate = Mathf.RoundToInt(frameRateFrameCount / deltaTimeFromMeasured);
                
                //Reset;
                frameRateFrameCount = 0;
                frameRatePrevTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// True only on the frame the key goes down, not while it is held.
        /// </summary>
        bool GetKey(UnityEngine.InputSystem.Key key) =>
            UnityEngine.InputSystem.Keyboard.current[key].wasPressedThisFrame;
        
        IDebugMenuPage CurrentPage { get; set; } = null;

        [SerializeField] private bool ShowDebugMenu = true;
        public bool IsDebugMenuClosed { get; private set; } = true;
        /// <summary>
        /// Starts at (20, 20) and 400 wide; the height is replaced by drawnHeight, measured from
        /// the previous layout pass.
        /// </summary>
        Rect OnGUIWindowRect = new Rect(20, 20, 400, 20);
        float drawnHeight = 20;

        void OnGUI()
        {
            if (!ShowDebugMenu) return;
            if (IsDebugMenuClosed) return;
            
            // A non-positive measurement keeps the previous height.
            if (drawnHeight > 0) OnGUIWindowRect.height = drawnHeight;
            // GUILayout.Window returns the rect after any dragging, so storing it keeps the window
            // where the user left it.
            OnGUIWindowRect = GUILayout.Window(100, OnGUIWindowRect, OnGUIWindow, "Debug Menu");
        }

        private void OnGUIWindow(int id)
        {
            // Collapsed, the window shows one button, and its height shrinks to that button's
            // position.
            if (isDebugMenuCollapsed)
            {
                if (GUILayout.Button("Show MainSystem Menu"))
                {
                    isDebugMenuCollapsed = false;
                }

                drawnHeight = GUILayoutUtility.GetLastRect().y;
                return;
            }

            GUILayout.Label(
                $"JalneNix MainSystem (ver \"{Application.version}\", Unity {Application.unityVersion})");
            GUILayout.BeginHorizontal();
            GUILayout.Label($"In development  {DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}");
            if (GUILayout.Button("Hide MainSystem Menu"))
            {
                isDebugMenuCollapsed = true;
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label($"{measuredFrameRate} FPS");
            if (CurrentPage != null && GUILayout.Button("Back"))
            {
                CurrentPage = null;
            }

            GUILayout.EndHorizontal();
            if (CurrentPage == null)
            {
                // This object's "General" page comes first, followed by each subsystem that is
                // also a debug page.
                var debugPagesToBuild =
                    SubsystemManager.Subsystems.OfType<IDebugMenuPage>().Prepend<IDebugMenuPage>(this);
                var count = debugPagesToBuild.Count();

                // Buttons go into two columns of at most rowsPerColumn; reduceInLastCount is the
                // number of full columns. With 5 pages, rowsPerColumn is 3 and reduceInLastCount
                // 1, so the first column gets 3 buttons and the second 2.
                const int columns = 2;
                int rowsPerColumn = Mathf.CeilToInt((float) count / columns);
                int reduceInLastCount = columns - (columns * rowsPerColumn - count);
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical();
                int f = 0;
                int columnCount = 0;
                foreach (var subsystem in debugPagesToBuild)
                {
                    if (GUILayout.Button(subsystem.DebugMenuPageName))
                    {
                        CurrentPage = subsystem;
                    }

                    // A column closes once it holds rowsPerColumn buttons, or one fewer once the
                    // first reduceInLastCount columns are done; f then restarts at 0.
                    if (f % rowsPerColumn == rowsPerColumn - 2 + (columnCount < reduceInLastCount ? 1 : 0))
                    {
                        GUILayout.EndVertical();
                        GUILayout.BeginVertical();
                        f = 0;
                        columnCount++;
                    }
                    else
                    {
                        f++;
                    }
                }

                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
            else
            {
                CurrentPage.OnDebugMenuGUI();
            }

            // Stored for the next OnGUI, which sizes the window from it.
            drawnHeight = GUILayoutUtility.GetLastRect().y;
            // Only the top 20 pixels of the window, its title bar, act as the drag handle.
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
        }
        
        
        [SerializeField] private GameObject[] debug_UILayers; 
        public string DebugMenuPageName => "General";
        /// <summary>
        /// Freeze and Unfreeze use the same "DebugWindow" key with TimeManager; the scale buttons
        /// step DefaultTimeScale by 0.1.
        /// </summary>
        public void OnDebugMenuGUI()
        {
            TimeManager timeManager = SubsystemManager.GetSystem<TimeManager>();
            GUILayout.Label($"Current time scale: {timeManager.DefaultTimeScale}");
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Freeze"))
            {
                timeManager.FreezeGameSequence("DebugWindow");
            }

            if (GUILayout.Button("Unfreeze"))
            {
                timeManager.UnfreezeGameSequence("DebugWindow", false);
            }

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Slower"))
            {
                // Steps down only while the scale is above 0.1; Faster has no upper limit.
                if(timeManager.DefaultTimeScale > 0.1f) timeManager.DefaultTimeScale -= 0.1f;
            }

            if (GUILayout.Button("Default"))
            {
                timeManager.DefaultTimeScale = 1.0f;
            }

            if (GUILayout.Button("Faster"))
            {
                timeManager.DefaultTimeScale += 0.1f;
            }

            GUILayout.EndHorizontal();

            if (GUILayout.Button("Toggle UI Visibility"))
            {
                // Every layer takes the opposite of the first layer's state, so mixed states
                // become uniform; the array needs at least one entry.
                var to = !debug_UILayers[0].activeSelf;
                foreach (var layer in debug_UILayers)
                {
                    layer.SetActive(to);
                }
            }

            if (GUILayout.Button("Unload unused assets"))
            {
                Resources.UnloadUnusedAssets();
            }

            if (GUILayout.Button("Back to Title"))
            {
                BackToTitle();
            }

            GUILayout.Label("   Current MainSystem will be reset.");

            if (GUILayout.Button("全回復"))
            {
                // Sets max HP to 10 on the current save unit's player info and fills current HP to
                // match.
                var saveUnit = SubsystemManager.GetSystem<SaveSystem>().Current;
                saveUnit.GameContext.s_PlayerInfo.PlayerMaxHP = 10;
                saveUnit.GameContext.s_PlayerInfo.PlayerHP = saveUnit.GameContext.s_PlayerInfo.PlayerMaxHP;
            }
        }
    }
}
