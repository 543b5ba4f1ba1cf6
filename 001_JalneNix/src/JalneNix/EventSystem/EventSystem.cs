/*
 * Plays event scripts and hosts them in the field. EventScriptPlayer runs one script at a time: it
 * locks player operation under a fixed key and optionally freezes the game sequence, then undoes
 * both when the command stream completes or ForceStop is called. FieldEvent loads its script in
 * one of three ways during Initialize and keeps its GameObject active only while its conditions
 * hold. When acted on, it hands its script to the shared player and clears its first-run flags
 * once that player goes idle. FieldShop opens the shop UI with its data when acted on.
 */
using System;
using Cysharp.Threading.Tasks;
using ORLL.Unity;
using JalneNix.MainSystems.Save;
using JalneNix.Operation;
using JalneNix.UI;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

namespace JalneNix.EventSystem
{
    public class EventScriptPlayer : MonoBehaviour
    {
        /// <summary>
        /// One lock key serves every run. Lock and Unlock stay paired only because Play refuses a
        /// second script while one is running.
        /// </summary>
        private static readonly string playerOperationLockKey = "JalneNix.EventSystem.EventScriptPlayer.Play";
        [SerializeField] private EventPlayingEnvironment _EventPlayingEnvironment;

        public EventPlayingEnvironment EventPlayingEnvironment => _EventPlayingEnvironment;
        /// <summary>
        /// Running means Script is set. Play sets it, and either completion or ForceStop clears it.
        /// </summary>
        public bool IsRunning => Script != null;
        public EventScript Script { get; private set; }

        private TimeManager timeManager;
        private PlayerSystem playerSystem;
        /// <summary>
        /// Kept so ForceStop can dispose the command stream. The completion handler does not clear
        /// it.
        /// </summary>
        private IDisposable playingSubscription;

        public static EventScriptPlayer Instance => MainSystem.Instance.EventScriptPlayer;

        public bool Play(EventScript script, EventExecutionContext context)
        {
            return Play(script, context, null);
        }

        public bool Play(EventScript script, EventExecutionContext context, Action onPlayEnd)
        {
            // A second request while a script runs returns false and leaves the current lock and
            // freeze in place.
            if (IsRunning)
            {
                Debug.LogWarning("EventScriptPlayer: Failed to play EventScript. It is already running other script.");
                return false;
            }

            PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Lock(playerOperationLockKey);


            Debug.Log("PlayerSystem.Instance" + PlayerSystem + "");
            Debug.Log("PlayerSystem.Instance.CurrentPlayerSubject" + PlayerSystem + "");

            // The freeze happens only when the context asks for it, but completion and ForceStop
            // both unfreeze under the same name either way.
            if (context.FreezeGameSequence) TimeManager.FreezeGameSequence("EventScriptPlayer");
            Script = script;

            // Commands read the environment from the context, so it is set before they start. The
            // caller's context object is changed in place.
            context.PlayingEnvironment = _EventPlayingEnvironment;


            // Values and errors are ignored. Only completion releases the lock, unfreezes, clears
            // Script and then calls onPlayEnd, so onPlayEnd already sees IsRunning as false.
            playingSubscription = Script.Commands.Play(context).Subscribe(_ => { },
                _ => { },
                () =>
                {
                    Debug.Log("EventScriptPlayer: Completed");

                    PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Unlock(playerOperationLockKey);

                    TimeManager.UnfreezeGameSequence("EventScriptPlayer", false);
                    Script = null;

                    onPlayEnd?.Invoke();
                });

            return true;
        }

        public void ForceStop()
        {
            if (!IsRunning) return;

            // Stops the commands, releases the lock and freeze, then clears Script, which makes
            // IsRunning false and lets Play accept a new script.
            playingSubscription?.Dispose();
            playingSubscription = null;

            PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Unlock(playerOperationLockKey);

            TimeManager.UnfreezeGameSequence("EventScriptPlayer", false);
            Script = null;
        }

        /// <summary>
        /// Looked up once from SubsystemManager and cached. A null result is looked up again on the
        /// next access.
        /// </summary>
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

        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }
    }


    /// <summary>
    /// A field object that plays an EventScript when acted on and keeps its own first-time flag and
    /// event variables in a bool store.
    /// </summary>
    [Obsolete("Mukuro移行に伴い廃止")]
    public class FieldEvent : JalneNixObjectInitializable, IActable
    {
        private static readonly string VariableKeyIsFirstTimeInGameContext = "!IsFirstTime";

        public enum EventScriptLoadingType
        {
            SerializedReference,
            Addressables,
            Inline
        }

        [SerializeField]
        private EventScriptLoadingType LoadingType;

        [SerializeField]
        [FormerlySerializedAs("EventAssetAddressable")]
        private AssetReferenceEventAsset _EventAssetAddressable;

        [SerializeField][Malee.List.Reorderable()]
        private ConditionList Conditions;

        [SerializeField]
        private EventAsset EventAssetSerializedReference;

        [SerializeField]
        private EventScript InlineScript;

        [SerializeField]
        protected EventExecutionContext Context;

        [SerializeField]
        private ActionInfo _ActionInfo;


        private bool IsRunningReserved = false;
        private bool _IsRunning;
        public bool IsFirstTimeInGameContext
        {
            get
            {
                // A missing key reads as true. Once Update writes false after a run, later reads
                // return false.
                return !HasKeyBool(VariableKeyIsFirstTimeInGameContext) || GetBool(VariableKeyIsFirstTimeInGameContext);
            }

            private set
            {
                SetBool(VariableKeyIsFirstTimeInGameContext, value);
            }
        }
        public bool IsFirstTimeInThisInstance { get; private set; } = true;

        public void SetEventVariableBool(string key, bool value)
        {
            // Event variables share the bool store with the first-time flag and are kept apart by
            // a prefix. For example, key "door" is stored as "!EventVariable/door".
            SetBool("!EventVariable/" + key, value);
        }

        public bool GetEventVariableBool(string key)
        {
            string constKey = "!EventVariable/" + key;

            // An unset event variable reads as false, unlike the first-time flag.
            return HasKeyBool(constKey) && GetBool(constKey);
        }

        public bool IsRunning
        {
            get => _IsRunning;
            set
            {
                _IsRunning = value;
                // ActionInfo.IsActive always holds the opposite of IsRunning, so setting IsRunning
                // true makes it false.
                _ActionInfo.IsActive = !_IsRunning;
            }
        }
        public AssetReferenceEventAsset EventAssetAddressable => _EventAssetAddressable;

        private EventScript Script
        {
            get;
            set;
        }

        public ActionInfo ActionInfo => _ActionInfo;

        protected virtual void OnPlayEvent()
        {
        }

        protected virtual void OnPlayEndEvent()
        {
            // After a run, the conditions are checked again, which may deactivate the GameObject.
            ApplyConditions();
        }

        public void Act()
        {
            // Acting before Initialize has set Script only reserves a run. OnMainSystemInitialized
            // starts it later if the conditions pass.
            if (Script == null)
            {
                Debug.LogError("EventAsset is not loaded.");
                IsRunningReserved = true;
                return;
            }

            if (IsRunning)
            {
                Debug.LogError("Event is already running.");
                return;
            }

            Run();
        }

        private void Run()
        {
            // The host is set on the shared Context before playback so that commands such as
            // IfFirstTime and SetVariableBool can reach this event.
            Context.EventPlayingHost = this;

            OnPlayEvent();
            // IsRunning is set only when the player accepts the script. A busy player leaves this
            // event idle, and OnPlayEndEvent is not called.
            if (EventScriptPlayer.Instance.Play(Script, Context, OnPlayEndEvent))
            {
                IsRunning = true;
            }
        }

        private void OnMainSystemInitialized()
        {
            // ApplyConditions runs first on every call, so the active state is updated even when
            // no run was reserved.
            if (ApplyConditions() && IsRunningReserved)
            {
                IsRunningReserved = false;
                Run();
            }
        }

        protected virtual void Update()
        {
            // Polls the shared player. Once this event is marked running and the player is idle,
            // the run counts as finished and both first-time flags become false. This also happens
            // after ForceStop.
            if (IsRunning && !EventScriptPlayer.Instance.IsRunning)
            {
                IsRunning = false;
                IsFirstTimeInGameContext = false;
                IsFirstTimeInThisInstance = false;
            }
        }

        private void OnDestroy()
        {
            if (LoadingType == EventScriptLoadingType.Addressables)
            {
                // The handle is assigned only after loading completes, so a default handle means
                // there is nothing to release.
                if (!AddressableAssetLoadingOperation.Equals(default(AsyncOperationHandle<EventAsset>)))
                {
                    Addressables.Release(AddressableAssetLoadingOperation);
                }
            }
        }

        private AsyncOperationHandle<EventAsset> AddressableAssetLoadingOperation;

        public override async UniTask Initialize()
        {
            // The flag is set before any await, so repeated or overlapping calls return early.
            if (IsInitialized) return;
            IsInitialized = true;

            switch (LoadingType)
            {
                case EventScriptLoadingType.Addressables:
                    {
                        var loadingOperation = EventAssetAddressable.LoadAssetAsync();
                        await loadingOperation;
                        // The handle is kept so OnDestroy can release it. Script is taken from the
                        // loaded asset.
                        AddressableAssetLoadingOperation = loadingOperation;
                        Script = loadingOperation.Result.Script;
                    }
                    break;
                case EventScriptLoadingType.SerializedReference:
                    {
                        // The non-Addressables branches yield once, so every loading type resumes
                        // asynchronously.
                        await UniTask.Yield();

                        if (EventAssetSerializedReference)
                        {
                            Script = EventAssetSerializedReference.Script;
                        }
                        else
                        {
                            Debug.LogWarning("FieldEvent SerializedReference null",
                                this.gameObject);
                        }
                    }
                    break;
                case EventScriptLoadingType.Inline:
                    {
                        await UniTask.Yield();

                        Script = InlineScript;
                    }
                    break;
                default:
                    await UniTask.Yield();
                    break;
            }

            // If the main system is already initialized, the reserved-run check runs now.
            // Otherwise it waits for the first Initialized status.
            if (MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
            {
                OnMainSystemInitialized();
            }
            else
            {
                MainSystem.Instance.Status.First(status => status == MainSystemStatus.Initialized)
                    .Subscribe(_ => { OnMainSystemInitialized(); });
            }

            // Conditions are applied at once and again on every change reported for this host.
            ApplyConditions();
            Conditions.OnValueChanged(this).Subscribe(_ =>
            {
                Debug.Log("OnValueChanged", this);
                ApplyConditions();
            });
        }

        private bool ApplyConditions()
        {
            bool result = Conditions.Evaluate(this);

            //Destroy によるエラーを防ぐ
            if (this)
            {
                // Deactivating the GameObject also stops Unity calling Update, so a running event
                // that its conditions hide does not clear its flags until it is active again.
                gameObject.SetActive(result);
            }
            else
            {
                Debug.LogWarning("This FieldEvent is already destroyed!");
            }

            // The evaluation result is returned even when the object has been destroyed.
            return result;
        }
    }

    /// <summary>
    /// Opens the shop UI for shopData when acted on, without using an event script.
    /// </summary>
    public class FieldShop : MonoBehaviour, IActable {

        public static readonly string KEY_FIELDSHOP = "FieldShop";

        [SerializeField]
        private ActionInfo actionInfo;

        public ActionInfo ActionInfo => actionInfo;

        [SerializeField]
        private ShopData shopData;

        private EventExecutionReference reference;


        public void Act()
        {
            SubsystemManager.GetSystem<UIShop>().StartShop(shopData, null);
        }
    }
}
