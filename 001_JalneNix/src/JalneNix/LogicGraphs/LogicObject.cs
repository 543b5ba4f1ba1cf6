/*
 * Base component that links a scene object to a logic graph through one boolean active state.
 * Gameplay code changes the state through the IsActive setter, while the graph changes it through
 * ApplyLogicState. Both paths send the new state to ILogicGraphOutputTarget components on the same
 * GameObject. Both also send it to ILogicObjectEventHandler components, unless a subclass chooses
 * to send that event itself. A change from the graph can also start an interrupt sequence, which
 * locks player control, can freeze the game, moves the camera and shows a letterbox around the
 * subclass's InterruptSequenceApply.
 */
using Cysharp.Threading.Tasks;
using LogicGraphs;
using JalneNix.EventSystem;
using JalneNix.Ixrolor;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace JalneNix.LogicGraphs
{
    /// <summary>
    /// Event data that carries the active state to ILogicObjectEventHandler components.
    /// </summary>
    public class LogicObjectEventData : BaseEventData
    {
        public bool Value { get; set; }

        public LogicObjectEventData(UnityEngine.EventSystems.EventSystem eventSystem, bool value) : base(eventSystem)
        {
            Value = value;
        }
    }
    
    public class LogicObject : MonoBehaviour, ILogicGraphInputSource, ILogicGraphOutputTarget
    {
        private bool isActive;

        public bool IsActive
        {
            get => isActive;
            set
            {
                // Assigning the value the object already has does nothing, so no events are sent
                // twice.
                if (isActive != value)
                {
                    isActive = value;
                    
                    // Targets on this GameObject include this component itself. Its
                    // ApplyLogicState sees the value already matches and returns at once.
                    SendLogicGraphOutputEvent(false);

                    // && binds tighter than ||. The event is sent when becoming active without
                    // manual activation events, or when becoming inactive without manual
                    // deactivation events.
                    if (isActive && !ManualLogicObjectEventOnActivate || !isActive && !ManualLogicObjectEventOnDeactivate)
                    {
                        SendLogicObjectEvent(false);
                    }

                    // Only this local path calls OnActiveStateChanged. ApplyLogicState calls
                    // OnActiveStateAppliedByLogicGraph instead.
                    OnActiveStateChanged(isActive);
                }
            }
        }

        /// <summary>
        /// Both event data objects are created on first send with the EventSystem that is current
        /// at that moment. After that they are reused, and Value is overwritten before every send.
        /// </summary>
        private LogicGraphOutputEventData tempOutputEventData;
        private LogicObjectEventData tempObjectEventData;
        
        protected void SendLogicGraphOutputEvent(bool isStateRestoration)
        {
            tempOutputEventData ??= new LogicGraphOutputEventData(UnityEngine.EventSystems.EventSystem.current, false);

            tempOutputEventData.Value = IsActive;

            // The two branches differ only in the restoration flag passed on to each target.
            if (isStateRestoration)
            {
                ExecuteEvents.Execute<ILogicGraphOutputTarget>(gameObject, tempOutputEventData,
                    (output, eventData) =>
                    {
                        if (eventData is LogicGraphOutputEventData data)
                        {
                            output.ApplyLogicState(data.Value, true);
                        }
                    });
            }
            else
            {
                ExecuteEvents.Execute<ILogicGraphOutputTarget>(gameObject, tempOutputEventData,
                    (output, eventData) =>
                    {
                        if (eventData is LogicGraphOutputEventData data)
                        {
                            output.ApplyLogicState(data.Value, false);
                        }
                    });
            }
        }
        
        protected void SendLogicObjectEvent(bool isStateRestoration)
        {
            tempObjectEventData ??= new LogicObjectEventData(UnityEngine.EventSystems.EventSystem.current, false);

            tempObjectEventData.Value = IsActive;

            // During restoration, a handler runs only if its TriggerOnRestore is true. For
            // example, a sound trigger can stay silent while a saved state is being loaded.
            if (isStateRestoration)
            {
                ExecuteEvents.Execute<ILogicObjectEventHandler>(gameObject, tempObjectEventData,
                    (output, eventData) =>
                    {
                        if (eventData is LogicObjectEventData data && output.TriggerOnRestore)
                        {
                            output.OnStateChanged(data.Value);
                        }
                    });
            }
            else
            {
                ExecuteEvents.Execute<ILogicObjectEventHandler>(gameObject, tempObjectEventData,
                    (output, eventData) =>
                    {
                        if (eventData is LogicObjectEventData data)
                        {
                            output.OnStateChanged(data.Value);
                        }
                    });
            }
        }

        /// <summary>
        /// state-changedでも発生させたい時はオーバーライドしよう
        /// </summary>
        /// <param name="value"></param>
        protected virtual void OnActiveStateChanged(bool value)
        {
        }

        /// <summary>
        /// LogicGraphを介して操作された時のみ呼ばれます。
        /// </summary>
        /// <param name="value"></param>
        protected virtual void OnActiveStateAppliedByLogicGraph(bool value)
        {
        }

        /// <summary>
        /// By default there is no interrupt sequence. If a subclass enables one, it focuses on this
        /// object's transform, freezes the game sequence, and waits 1 second before and after
        /// InterruptSequenceApply.
        /// </summary>
        protected virtual bool InterruptSequenceOnActivate => false;
        protected virtual bool InterruptSequenceOnDeactivate => false;
        protected virtual Transform InterruptSequencePosition => transform;
        protected virtual bool InterruptSequenceFreeze => true;
        protected virtual float InterruptSequenceDelay => 1.0f;

        protected virtual bool ManualLogicObjectEventOnActivate => false;
        protected virtual bool ManualLogicObjectEventOnDeactivate => false;


        /// <summary>
        /// Player operation is locked for the whole sequence through using, so the lock is released
        /// even if a step throws. Exceptions are caught and logged, because nothing awaits this
        /// fire-and-forget task.
        /// </summary>
        private async UniTaskVoid InterruptSequence()
        {
            try
            {
                TimeManager timeManager = SubsystemManager.GetSystem<TimeManager>();
                PlayerSystem playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                CameraManager cameraManager = SubsystemManager.GetSystem<CameraManager>();
                global::Ixrolor.EventScriptPlayerBase esp = JalneNixEventScriptPlayer.Instance;
                Letterbox letterBox = esp.GetModule<JalneNixModule>().LetterBox;

                // The handle contains the instance ID, so sequences of different objects freeze
                // and unfreeze under different handles.
                var freezeHandle = $"{nameof(LogicObject)}.{GetInstanceID()}";
                var freeze = InterruptSequenceFreeze;
                
                using (playerSystem.CurrentPlayerSubject!.PlayerOperationLocker.Lock())
                {
                    if (freeze)
                    {
                        timeManager.FreezeGameSequence(freezeHandle);
                    }

                    cameraManager.SetOverrideTarget(InterruptSequencePosition, 0.1f);

                    letterBox.Show(Letterbox.LetterboxTransition.Grow, 0.2f);
                    // Delays use unscaled time, so they do not depend on Time.timeScale.
                    await UniTask.Delay(System.TimeSpan.FromSeconds(InterruptSequenceDelay), DelayType.UnscaledDeltaTime);

                    // InterruptSequenceApply is not awaited, so the second delay starts at once
                    // and runs alongside it.
                    InterruptSequenceApply();

                    await UniTask.Delay(System.TimeSpan.FromSeconds(InterruptSequenceDelay), DelayType.UnscaledDeltaTime);

                    letterBox.Hide(Letterbox.LetterboxTransition.Grow, 0.2f);
                    cameraManager.ResetOverrideTarget();

                    if (freeze)
                    {
                        timeManager.UnfreezeGameSequence(freezeHandle);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        protected virtual UniTask InterruptSequenceApply()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Gives the graph the current state when it reads this object as an input.
        /// </summary>
        public bool FetchLogicState()
        {
            return IsActive;
        }

        /// <summary>
        /// Entry point for the logic graph. It writes the field directly, bypassing the setter and
        /// OnActiveStateChanged. It then notifies the subclass, output targets and event handlers
        /// in that order, and starts the interrupt sequence only when the change is not a state
        /// restoration.
        /// </summary>
        public void ApplyLogicState(bool value, bool isStateRestoration)
        {
            // This early return also stops the loop when this component receives its own output
            // event.
            if (IsActive == value) return;

            isActive = value;
                    
            OnActiveStateAppliedByLogicGraph(value);

            SendLogicGraphOutputEvent(isStateRestoration);

            if (isActive && !ManualLogicObjectEventOnActivate || !isActive && !ManualLogicObjectEventOnDeactivate)
            {
                SendLogicObjectEvent(isStateRestoration);
            }

            if (!isStateRestoration && (value && InterruptSequenceOnActivate || !value && InterruptSequenceOnDeactivate))
            {
                InterruptSequence().Forget();
            }
        }
        
        #region debug

        /// <summary>
        /// Draws a small box to the right of the object's screen position, only while the debug
        /// menu is open. Screen y is flipped because GUI coordinates start at the top.
        /// </summary>
        protected void OnGUI()
        {
            if(!MainSystem.Instance || MainSystem.Instance.IsDebugMenuClosed)return;
            
            var targetCamera = Camera.main;
            if (targetCamera)
            {
                var position1 = targetCamera.WorldToScreenPoint(transform.position);
                
                GUILayout.BeginArea(new Rect(position1.x + 50.0f, Screen.height - position1.y, 150, autoHeight), GUI.skin.box);
                GUILayout.Label("IsActive: "+ IsActive);
                OnGUIWindow();
                var lastRect = GUILayoutUtility.GetLastRect();
                // The measured content height is used as the area height on the next call, so the
                // box is 0 high on its first frame.
                autoHeight = lastRect.y + lastRect.height;
                GUILayout.EndArea();
            }
        }

        protected virtual void OnGUIWindow()
        {
        }

        private float autoHeight;

        #endregion
    }
}
