/*
 * Ties a field object to an event script and shows the object only within a window of scenario
 * progress. Initialize loads the script from a direct reference or from Addressables, fetches its
 * variable store, parses the activateAfter and activateUntil states and subscribes to their
 * sources. It then evaluates OnConditionUpdated once, and every later change of a subscribed
 * source re-evaluates it and toggles the GameObject. Act or Run hands the loaded script to the
 * shared player, so Initialize must have finished loading first or Run throws.
 */
using UnityEngine;
using Discord;
using Ixrolor;
using Cysharp.Threading.Tasks;
using UniRx;
using Ixrolor.Dialog;
using JalneNix.Operation;

namespace JalneNix.Ixrolor
{
    public class IxrolorFieldEvent : MonoBehaviour, ILoggerSubject, IActable, IInitializable
    {
        public enum EventLoadingMethodType
        {
            SerializedReference,
            Addressables,
        }

        [SerializeField]
        bool freezeGameSequence = true;
        
        [SerializeField]
        bool controlHudVisibility = true;

        [SerializeField]
        private EventLoadingMethodType loadingMethod;

        [SerializeField]
        private ActionInfo actionInfo;
        public ActionInfo ActionInfo => actionInfo;

        [SerializeField]
        private AssetReferenceEventScriptAsset addressableAsset;

        [SerializeField]
        private EventScriptAsset serializedAsset;

        public EventScriptAsset LoadedAsset { get; set; }

        [SerializeField]
        private bool initializeOnStart = false;

        [ScenarioStateSelector]
        [SerializeField]
        string activateAfter;

        [ScenarioStateSelector]
        [SerializeField]
        string activateUntil;
        [System.NonSerialized]
        ScenarioState activateAfterState;
        [System.NonSerialized]
        ScenarioState activateUntilState;

        bool isInitialized;

        IVariableStore eventVariableStoreForCurrentEventScript;
        IVariableStoreContainer eventVariablesOnlyContainer;

        public string LoggerName => $"IxrolorFieldEvent ({gameObject.name})";

        public void Act()
        {
            Run();
        }

        private void Start()
        {
            if (initializeOnStart) Initialize().Forget();
        }

        public async UniTask Initialize()
        {
            // The flag is set before the first await, so a second call returns at once even while
            // loading is still running, and a failed load is never retried.
            if (isInitialized) return;
            isInitialized = true;

            // シナリオスクリプトの読み込み
            // 変数初期化
            LoadedAsset = await LoadScript();
            // On failure nothing is subscribed and the active state is never evaluated, so the
            // object keeps whatever active state it had.
            if (LoadedAsset == null)
            {
                ODebug.LogWarning(this, "イベントがロードできませんでした。", this);
                return;
            }
            eventVariableStoreForCurrentEventScript = JalneNixEventScriptPlayer.Instance.ScriptVariablesDatabase.GetStore(LoadedAsset);
            eventVariablesOnlyContainer = new VariableStoreContainer(null, eventVariableStoreForCurrentEventScript);

            if (!string.IsNullOrEmpty(activateAfter))
            {
                if (ScenarioState.TryParse(activateAfter, out activateAfterState))
                {
                    // AddTo ties the subscription to this component, so it is disposed when the
                    // GameObject is destroyed.
                    activateAfterState.SourceInGameContext?.OnValueChanged.Subscribe(_ =>
                    {
                        OnConditionUpdated();
                    }).AddTo(this);
                }
                else
                {
                    ODebug.LogWarning(this, "ScenarioState (ActivateAfter) のパースに失敗しました");
                }
            }
            if (!string.IsNullOrEmpty(activateUntil))
            {
                if (ScenarioState.TryParse(activateUntil, out activateUntilState))
                {
                    // When both states share the same source, only the activateAfter subscription
                    // exists, so one change triggers one re-evaluation instead of two.
                    if (activateAfterState == null || (activateAfterState.SourceInGameContext != null && activateAfterState.SourceInGameContext != activateUntilState.SourceInGameContext))
                    {
                        activateUntilState.SourceInGameContext?.OnValueChanged.Subscribe(_ =>
                        {
                            OnConditionUpdated();
                        }).AddTo(this);
                    }
                }
                else
                {
                    ODebug.LogWarning(this, "ScenarioState (ActivateUntil) のパースに失敗しました");
                }
            }

            // Applies the current scenario state immediately, since the subscriptions only fire on
            // later changes.
            OnConditionUpdated();

        }

        /// <summary>
        /// The object is available when the source has reached activateAfter (after &lt;= current)
        /// and has not yet reached activateUntil (until &gt; current), using ScenarioState's
        /// comparison operators. A missing state, a missing source or a failed comparison leaves
        /// that half true, so with neither configured the object is always active.
        /// </summary>
        void OnConditionUpdated()
        {
            bool active = true;

            if (activateAfterState != null && (activateAfterState.SourceInGameContext != null))
            {
                try
                {
                    active = activateAfterState <= activateAfterState.SourceInGameContext;
                }
                catch(System.Exception e)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {e}");
                }
            }

            bool nearLimit = true;
            if (activateUntilState != null && (activateUntilState.SourceInGameContext != null))
            {
                try
                {
                    nearLimit = activateUntilState > activateUntilState.SourceInGameContext;
                }
                catch (System.Exception e)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {e}");
                }
            }

            bool available = active && nearLimit;
            

            // This uses Unity's overloaded bool check: a source change can still fire after this
            // object is destroyed, and touching gameObject then would throw.
            if (this)
            {
                ODebug.Log(this, $"IsActive: {available}", this);
                gameObject.SetActive(available);
            }
            else
            {
                ODebug.LogWarning(this, $"This FieldEvent is already destroyed!");
            }
        }


        private async UniTask<EventScriptAsset> LoadScript()
        {
            // An undefined enum value yields null, which Initialize treats as a failed load.
            switch (loadingMethod)
            {
                case EventLoadingMethodType.SerializedReference:
                    return serializedAsset;
                case EventLoadingMethodType.Addressables:
                    return await addressableAsset.LoadAssetAsync();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 再生を開始します。
        /// </summary>
        public void Run()
        {
            // Also throws when Initialize has not finished or has failed, since LoadedAsset is
            // still null then.
            if (!LoadedAsset) { throw new System.NullReferenceException(); }

            // Subclass hook that runs before the option is built and the event is handed to the
            // player.
            OnPlayEvent();

            var option = new JalneNixEventPlayingOption(LoadedAsset)
            {
                SceneForRuntimeReference = gameObject.scene,
                FreezeGameSequence = freezeGameSequence,
                ControlHudVisibility = controlHudVisibility
            };

            JalneNixEventScriptPlayer.Instance.Play(option);
        }

        protected virtual void OnPlayEvent()
        {
        }
    }
}
