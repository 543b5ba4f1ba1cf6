/*
 * Owns the player character pair: a body entity (Yokaze) and a ghost entity (Asagi), both wrapped
 * in a PlayerSubject. SpawnPlayer must run first; until then Update does nothing. Each frame,
 * Update handles game over at zero HP and falls back to the default body when the current one is
 * destroyed or SP runs out. It also drains or refills SP by operation state and detects entry into
 * a new area, which asks AreaSystem to load it. It then picks the highest-priority nearby action
 * for the ActionNavigator and pulses the highlight on registered possessables. HP and SP live in
 * the SaveSystem's GameContext. Pausing goes through the PauseMenu and a named TimeManager freeze.
 */
using Cysharp.Threading.Tasks;
using MessagePack;
using JalneNix.Effects;
using JalneNix.Entities;
using JalneNix.Environment;
using JalneNix.MainSystems.Save;
using JalneNix.Operation;
using JalneNix.UI;
using PlayerLoopStage = Cysharp.Threading.Tasks.PlayerLoopTiming;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using ORLL.Unity;
using Seldemex.Utilities;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace JalneNix
{
    public class PlayerSystem : MonoBehaviour, ISubsystem, IDebugMenuPage, ILoggerSubject
    {
        /// <summary>
        /// Default action offered by possessable objects: triggered by button only, limited to the
        /// Ghost action layer, with priority 100.
        /// </summary>
        public static readonly ActionInfo PossessableDefaultAction = new ActionInfo
        {
            TriggedByButton = true,
            TriggedOnAwake = false,
            TriggedByTouch = false,
            Verb = "Possess",
            Key = 1,
            Priority = 100,
            Layers = new ActionInfoLayerMask()
            {
                Value = ActionInfoLayerMask.GetMask(ActionInfoLayer.Ghost)
            }
        };
        
        /// <summary>
        /// One-slot buffer for the area check, so only a single area collider is ever seen.
        /// </summary>
        private readonly Collider2D[] CurrentAreaChecker = new Collider2D[1];
        /// <summary>
        /// While this is locked, Update skips area detection entirely and no area loads are
        /// started.
        /// </summary>
        public LockerSubject AreaEnteringLocker { get; } = new LockerSubject();

        public enum PlayerLoadModeType
        {
            SerializedPrefab,
            AddressableAssets
        }
        
        /// <summary>
        /// Per-second SP rate last computed by UpdateSP. Positive values refill SP and negative
        /// values drain it.
        /// </summary>
        public float SPChangingRate => spChangingRate;
        
        /// <summary>
        /// Chooses whether SpawnPlayer instantiates the serialized prefabs or loads the Addressable
        /// references.
        /// </summary>
        [SerializeField] private PlayerLoadModeType PlayerLoadMode = PlayerLoadModeType.SerializedPrefab;

        [SerializeField] private AssetReferenceGameObject DefaultBodyAddressable;
        [SerializeField] private AssetReferenceGameObject DefautGhostAdressable;

        [SerializeField] private GameObject DefaultBodyPrefab;
        [SerializeField] private GameObject DefaultGhostPrefab;

        [SerializeField] private InputReceiver _InputReceiverMain;
        /// <summary>
        /// Main input handler for player.
        /// </summary>
        public InputReceiver InputReceiverMain => _InputReceiverMain;

        /// <summary>
        /// Layer of the area trigger colliders. The scene of the collider that is hit names the
        /// area.
        /// </summary>
        [SerializeField] private LayerMask AreaDefinition;
        [SerializeField] private LayerMask Actable;
        [SerializeField] private LayerMask Possessable;

        [SerializeField] private APField _APField;

        [SerializeField]
        private ActionNavigator _ActionNavigator;

        [SerializeField] private AreaName _AreaName;
        // Used for SceneLoading sequence. Scene name will be updated when the player moved into new Area.
        public AreaName AreaName => _AreaName;

        [SerializeField] private PauseMenu _PauseMenu;

        public EntityAsagiGhost Asagi { get; private set; }
        public EntityYokaze Yokaze { get; private set; }
        public PlayerSubject CurrentPlayerSubject { get; private set; }

        /// <summary>
        /// Up to 20 nearby actable or possessable colliders per frame. Any beyond that are not
        /// returned by the non-allocating overlap.
        /// </summary>
        Collider2D[] actableOverlapCache = new Collider2D[20];

        public string LoggerName => "PlayerSubject";
        /// <summary>
        /// Stays empty until the first area is found. That first area is recorded without
        /// triggering a load.
        /// </summary>
        private string currentPlayerArea;
        /// <summary>
        /// Flipped only when the menu actually opened or closed, so it stays in step with the
        /// PauseMenu.
        /// </summary>
        private bool isPausing;

        [SerializeField] private GameObject _PossessionLine;
        [SerializeField] private AudioSource _PossessionSESource;
        [SerializeField] private AudioClip _PossessionSE;
        [SerializeField] private AK.Wwise.Event possessSound;
		
        [SerializeField] private GameObject _GameOverPanel;
        [SerializeField] private AK.Wwise.Event evGameOver;
        
        private void Update()
        {
            // Skips everything until a player exists and is in an operating state.
            if (CurrentPlayerSubject?.CurrentBody == null) return;
            if (CurrentPlayerSubject.PlayerOperationState == PlayerSubject.PlayerOperationStateType.None) return;

            // Captured before any state change below, so the SP check and the possession filter
            // use the state the frame began with.
            var prevState = CurrentPlayerSubject.PlayerOperationState;

            // At zero HP: detaches input, shows the game-over panel, destroys both entities and
            // reloads the game after 3 seconds.
            if (SaveSystem.GameContext.s_PlayerInfo.PlayerHP == 0)
            {
                CurrentPlayerSubject.UnbindPlayer();
                _GameOverPanel.SetActive(true);
                evGameOver.Post(gameObject);
                Destroy(Yokaze.gameObject);
                Destroy(Asagi.gameObject);
                
                Observable.Timer(TimeSpan.FromSeconds(3), Scheduler.MainThread).Subscribe(_ => MainSystem.Instance.Reload());
            }
            
            // Return to default body when current body is destroyed
            if (!(CurrentPlayerSubject.CurrentBody as MonoBehaviour))
            {
                CurrentPlayerSubject.BackToDefaultBody();
            }
            
            // Runs before the SP check below, so SP that reaches 0 this frame sends the player
            // back in the same frame.
            UpdateSP();
		
		    // Only states that drain SP are forced back to the default body. DefaultBody refills
		    // SP.
		    if (SaveSystem.GameContext.s_PlayerInfo.PlayerSP == 0 && (prevState == PlayerSubject.PlayerOperationStateType.Possessing || prevState == PlayerSubject.PlayerOperationStateType.DefaultGhost))
            {
                CurrentPlayerSubject.BackToDefaultBody();
            }

            // Read after any fallback above, so the checks below use the body that is now current.
            Vector2 position = CurrentPlayerSubject.CurrentBody.Position;

            // Check area enter
            if (!AreaEnteringLocker.IsLocked)
            {
                // Uses a 1-unit radius, and the one-slot buffer means any hit returns exactly 1.
                if (Physics2D.OverlapCircleNonAlloc(position, 1.0f, CurrentAreaChecker, AreaDefinition) == 1)
                {
                    var scene = CurrentAreaChecker[0].gameObject.scene.name;

                    if (scene != currentPlayerArea)
                    {
                        ODebug.Log(this, $"Player entered into a new area \"{scene}\".");
                        // The first detected area is assumed to be loaded already. Only later
                        // changes call SetPrimaryArea.
                        if (!string.IsNullOrEmpty(currentPlayerArea))
                        {
                            var areaSys = SubsystemManager.GetSystem<AreaSystem>();
                            areaSys.SetPrimaryArea(scene).Forget();
                        }
                        else
                        {
                            ODebug.Log(this, "Skipping area loading process of initial area.");
                        }

                        currentPlayerArea = scene;
                    }
                }
            }

            // Check collision and update ActionInfo
            if (CurrentPlayerSubject.PlayerOperationLocker.IsLocked)
            {
                _ActionNavigator.CurrentActionInfo = null;
                CurrentPlayerSubject.CurrentActionInfo = null;
            }
            else
            {
                // Uses a smaller 0.2-unit radius than the area check, and looks at both actable
                // and possessable layers together.
                int count = Physics2D.OverlapCircleNonAlloc(position, 0.2f, actableOverlapCache, Actable | Possessable);
                if (count > 0)
                {
                    // The strict > comparison means that among equal priorities, the first
                    // collider returned wins.
                    int highestPriority = int.MinValue;
                    ActionInfo selectedActionInfo = null;
                    for (var i = 0; i < count; i++)
                    {
                        var actableOverlap = actableOverlapCache[i];
                        IActable actable = actableOverlap.GetComponent<IActable>();
                        ActionInfo actableActionInfo = null;

                        if (actable != null)
                        {
                            actableActionInfo = actable.ActionInfo;
                        }

                        // Ignore possession action if state is not Ghost
                        if (actable is IPossessable && prevState != PlayerSubject.PlayerOperationStateType.DefaultGhost)
                            continue;
                        
                        if (actableActionInfo != null && actableActionInfo.Priority > highestPriority && actable.ActionInfo.IsTrigged(CurrentPlayerSubject.PlayerOperationState) && actableActionInfo.IsActive)
                        {
                            // The winner's ActionInfo is stamped with its source object and
                            // actable before being handed on. Later, better candidates overwrite
                            // this choice.
                            actableActionInfo.Trigger = actableOverlap.gameObject;
                            actableActionInfo.Actable = actable;
                            highestPriority = actableActionInfo.Priority;
                            selectedActionInfo = actableActionInfo;
                        }
                    }

                    // Null when every overlap was filtered out, which clears the navigator.
                    _ActionNavigator.CurrentActionInfo = selectedActionInfo;
                    CurrentPlayerSubject.CurrentActionInfo = selectedActionInfo;
                }
                else
                {
                    _ActionNavigator.CurrentActionInfo = null;
                    CurrentPlayerSubject.CurrentActionInfo = null;
                }
            }

            if (IsPossessableHighlightActive)
            {
                // A sine wave over unscaled time with a 1-second period, mapped to 0..1 and then
                // square-rooted to stay bright longer. For example, t = 0 gives about 0.71, t =
                // 0.25 gives 1, and t = 0.75 gives 0. Unscaled time keeps it pulsing during a
                // pause.
                float highlight = (Mathf.Sin(Time.unscaledTime * 2 * Mathf.PI) + 1) * 0.5f;
                highlight = Mathf.Pow(highlight, 0.5f);
                SetPossessableHighlight(highlight);
            }
        }

        /// <summary>
        /// Fractional SP carried between frames. UpdateSP converts it into whole-point changes.
        /// </summary>
        private float spToAdd;
        private float spChangingRate;
        private SaveSystem saveSystem;
        private TimeManager timeManager;
        private EnvironmentManager environmentManager;

        /// <summary>
        /// Sets the SP rate from the operation state. Possession drains 0.035 per second per unit
        /// of distance from the default body, but never less than 0.25 per second. A distance of 20
        /// gives -0.7, while a distance of 2 gives -0.07, which the Min raises to a -0.25 drain.
        /// </summary>
        private void UpdateSP()
        {
            switch (CurrentPlayerSubject.PlayerOperationState)
            {
                case PlayerSubject.PlayerOperationStateType.DefaultBody:
                    spChangingRate = 0.7f;
                    break;
                case PlayerSubject.PlayerOperationStateType.DefaultGhost:
                    spChangingRate = -0.4f;
                    break;
                case PlayerSubject.PlayerOperationStateType.Possessing:
                    Vector3 defaultBodyPosition = (CurrentPlayerSubject.DefaultBody as MonoBehaviour).transform.position;
                    Vector3 possessingBodyPosition =
                        (CurrentPlayerSubject.CurrentBody as MonoBehaviour).transform.position;
                    spChangingRate = -0.035f * (defaultBodyPosition - possessingBodyPosition).magnitude; 
                    spChangingRate = Mathf.Min(-0.25f,
                        spChangingRate);
                    break;
                default:
                    spChangingRate = 0f;
                        break;
            }

            // Uses scaled deltaTime, so SP stops changing while time scale is zero.
            spToAdd += Time.deltaTime * spChangingRate;

            // At most one point changes per frame, and the remainder is carried over. At +0.7 per
            // second, a point is gained about every 1.43 s.
            if (spToAdd >= 1)
            {
                spToAdd--;
                SaveSystem.GameContext.s_PlayerInfo.PlayerSP++;
            }
            else if (spToAdd <= -1)
            {
                spToAdd++;
                SaveSystem.GameContext.s_PlayerInfo.PlayerSP--;
            }
        }

        /// <summary>
        /// Both entities are marked DontDestroyOnLoad, so they would outlive this system unless
        /// destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (Yokaze && Yokaze.gameObject)
            {
                Destroy(Yokaze.gameObject);
            }

            if (Asagi && Asagi.gameObject)
            {
                Destroy(Asagi.gameObject);
            }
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
        /// Coroutine that creates the body and ghost at the save point, fixes z at -1.5, and
        /// finishes only after PlayerSubject.SetupPlayer completes.
        /// </summary>
        public IEnumerator SpawnPlayer(Transform savePoint)
        {
            Vector3 position =
                new Vector3(savePoint.position.x, savePoint.position.y, -1.5f);

            switch (PlayerLoadMode)
            {
                case PlayerLoadModeType.SerializedPrefab:
                    Yokaze = Instantiate(DefaultBodyPrefab, position, savePoint.rotation)
                        .GetComponent<EntityYokaze>();
                    Asagi = Instantiate(DefaultGhostPrefab, position, savePoint.rotation)
                        .GetComponent<EntityAsagiGhost>();
                    // Waits one frame after instantiating, so the new objects get their first
                    // frame before setup continues.
                    yield return null;
                    break;
                case PlayerLoadModeType.AddressableAssets:
                    // Each asset load is awaited before instantiating. The same handle variable is
                    // reused for the ghost load.
                    var op = Addressables.LoadAssetAsync<GameObject>(DefaultBodyAddressable);
                    yield return op;
                    ODebug.Log(this, $"Yokaze Addressable is {op.Result != null}");
                    Yokaze = Instantiate(op.Result, position, savePoint.rotation).GetComponent<EntityYokaze>();
                    op = Addressables.LoadAssetAsync<GameObject>(DefautGhostAdressable);
                    yield return op;
                    Asagi = Instantiate(op.Result, position, savePoint.rotation).GetComponent<EntityAsagiGhost>();

                    break;
            }

            // Keeps both entities alive across scene loads. OnDestroy is their only cleanup here.
            DontDestroyOnLoad(Yokaze.gameObject);
            DontDestroyOnLoad(Asagi.gameObject);

            CurrentPlayerSubject = new PlayerSubject();

            yield return CurrentPlayerSubject.SetupPlayer(Yokaze, Asagi, InputReceiverMain.InputMain, _APField);
        }

        public void TogglePause()
        {
            var result = false;
            if (isPausing)
            {
                result = Unpause();
            }
            else
            {
                // If something else has already frozen the game sequence, the pause menu is not
                // opened.
                if (TimeManager.IsGameSequenceFreezed)
                {
                    return; // すでに他の要因でポーズしている場合は、ポーズを操作しないようにする。
                }
                result = Pause();
            }

            if (result)
            {
                // The toggle only flips when Pause or Unpause reports that the menu really
                // changed.
                isPausing = !isPausing;
            }
        }

        private bool Pause()
        {
            if (_PauseMenu.ShowMenu())
            {
                // Freeze and unfreeze use the same key, so this pause releases only its own
                // freeze.
                TimeManager.FreezeGameSequence(nameof(PauseMenu));
                return true;
            }
            return false;
        }

        private bool Unpause()
        {
            if (_PauseMenu.CloseMenu())
            {
                TimeManager.UnfreezeGameSequence(nameof(PauseMenu));
                return true;
            }
            return false;
        }
        
        public void SpawnPossessionLine(Vector2 position)
        {
            // Disabling and then re-enabling restarts the line object's enable-time behaviour,
            // even if it is already showing.
            _PossessionLine.SetActive(false);
            _PossessionLine.SetActive(true);
            _PossessionLine.transform.position = position;
            _PossessionSESource.PlayOneShot(_PossessionSE);
            possessSound.Post(gameObject);
        }

        private List<IPossessable> highlightTargets = new List<IPossessable>();

        /// <summary>
        /// Only MonoBehaviour-backed possessables are kept, because SetPossessableHighlight drops
        /// destroyed ones through Unity's object check.
        /// </summary>
        public void RegisterPossessableAsHighlightTarget(IPossessable possessable)
        {
            if (possessable is MonoBehaviour)
            {
                highlightTargets.Add(possessable);
            }
        }

        private bool IsPossessableHighlightActive { get; set; }

        public void ActivatePossassableHighlight()
        {
            IsPossessableHighlightActive = true;
        }

        public void DeactivatePossassableHighlight()
        {
            IsPossessableHighlightActive = false;
            // Resets every target to 0, so nothing is left half-lit when the pulse stops.
            SetPossessableHighlight(0f);
        }

        /// <summary>
        /// The first loop removes destroyed targets while assigning the value; i-- re-checks the
        /// element that shifts into the removed slot. The value is then assigned again to every
        /// remaining target.
        /// </summary>
        private void SetPossessableHighlight(float a)
        {
            for (var i = 0; i < highlightTargets.Count; i++)
            {
                IPossessable possessable = highlightTargets[i];
                if (possessable is MonoBehaviour mb && !mb)
                {
                    highlightTargets.RemoveAt(i);
                    i--;
                    continue;
                }

                possessable.Highlight = a;
            }

            foreach (var possessable in highlightTargets)
            {
                possessable.Highlight = a;
            }
        }
        
        /// <summary>
        /// Looked up from SubsystemManager on first use and cached. The lookup is retried while the
        /// result is null.
        /// </summary>
        public SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null)
                {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }

                return saveSystem;
            }
        }

        protected TimeManager TimeManager
        {
            get
            {
                if (timeManager == null)
                {
                    timeManager = SubsystemManager.GetSystem<TimeManager>();
                }

                return timeManager;
            }
        }

        protected EnvironmentManager EnvironmentManager
        {
            get
            {
                if (environmentManager == null)
                {
                    environmentManager = SubsystemManager.GetSystem<EnvironmentManager>();
                }

                return environmentManager;
            }
        }

        public string DebugMenuPageName => "PlayerSystem";

        /// <summary>
        /// Requires SpawnPlayer to have created CurrentPlayerSubject.
        /// </summary>
        public void OnDebugMenuGUI()
        {
            CurrentPlayerSubject.OnGUIDebugMenuPage();
        }
    }
}
