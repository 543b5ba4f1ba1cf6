/*
 * Tracks which IPossessable the player controls and feeds it each input. SetupPlayer must run
 * first: it stores both default bodies, initializes them, subscribes UpdateInput, possesses the
 * default body, deactivates the ghost's GameObject and creates both lockers. Switching goes
 * through LeaveCurrentBodyAndPossessBody, which only calls Leave and Possess on the bodies;
 * CurrentBody and PlayerOperationState change only in OnPossessed, OnKicked and UnbindPlayer, and
 * each CurrentBody assignment is published through OnCurrentPossessableChanged.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using JalneNix.EventSystem;
using JalneNix.Operation;
using JalneNix.Effects;
using Seldemex.Utilities;
using UnityEngine;
using UniRx;

namespace JalneNix
{
    /// <summary>
    /// Player operation manager instance.
    /// </summary>
    public class PlayerSubject : ISoul
    {
        public enum PlayerOperationStateType
        {
            /// <summary>Not yet bound to player.</summary>
            None,

            /// <summary>Yokaze: the default body</summary>
            DefaultBody,

            /// <summary>Asagi: the default ghost (subbody after turn machine power expiry)</summary>
            DefaultGhost,

            /// <summary>Player is possessing other object.</summary>
            Possessing
        }

        #region Piercage

        private PlayerOperationStateType playerOperationState;

        /// <summary>
        /// Operation state of the player.
        /// </summary>
        public PlayerOperationStateType PlayerOperationState
        {
            get => playerOperationState;
            private set
            {
                playerOperationState = value;
            }
        }

        private TimeManager timeManager;

        /// <summary>
        /// Returns <see cref="JalneNix.TimeManager"/> instance.
        /// Notice that this property is prohibited before instance constructing.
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

        /// <summary>
        /// Default operation target.
        /// </summary>
        public IPossessable DefaultBody { get; private set; }

        /// <summary>
        /// Ghost status.
        /// </summary>
        public IPossessable DefaultGhost { get; private set; }

        #endregion

        /// <summary>
        /// Receives every CurrentBody assignment, including null and repeats of the same body.
        /// </summary>
        private readonly Subject<IPossessable> onCurrentPossessableChanged = new Subject<IPossessable>();

        /// <summary>
        /// True only while LeaveCurrentBodyAndPossessBody runs; OnKicked reads it to tell a leave
        /// started here from one the body started itself.
        /// </summary>
        private bool PossessionOperatedBySelf { get; set; }

        public SoulType SoulType => SoulType.Friend;

        private ActionInfo currentActionInfo;

        public ActionInfo CurrentActionInfo
        {
            get => currentActionInfo;
            set
            {
                // Only a different ActionInfo resets the touch flag, so a touch-triggered action
                // fires once per ActionInfo; reassigning the same one keeps it spent.
                if (currentActionInfo != value)
                {
                    currentActionInfo = value;
                    wasCurrentActionTriggeredByTouch = false;
                }
            }
        }

        /// <summary>
        /// While locked, UpdateInput neutralizes the input and skips every shortcut but still
        /// passes it to the body.
        /// </summary>
        public LockerSubject PlayerOperationLocker { get; private set; }
        
        /// <summary>
        /// While locked, Act3 does not toggle liberation; the LockerSubject receives
        /// OnLiberationLocked as its callback.
        /// </summary>
        public LockerSubject IsLiberationLocked { get; private set; }

        private bool wasCurrentActionTriggeredByTouch;

        /// <summary>
        /// Runs as a coroutine so each body implementing IInitializable finishes Initialize,
        /// default body first, before input is subscribed. isInitialized is set only at the end, so
        /// the first possession here shows no possession line.
        /// </summary>
        public IEnumerator SetupPlayer(IPossessable yokaze, IPossessable asagi,
            IObservable<OperationInput> updateInput, APField apField)
        {
            this.apField = apField;
            DefaultBody = yokaze;
            DefaultGhost = asagi;

            if (DefaultBody is IInitializable yokazeInitializable)
                yield return yokazeInitializable.Initialize().ToCoroutine();

            if (asagi is IInitializable asagiInitializable)
                yield return asagiInitializable.Initialize().ToCoroutine();

            updateInput.Subscribe(UpdateInput);
            
            PossessDefaultBody();

            // If Asagi has authority, she and AP field should be deactivated.
            if (DefaultGhost is MonoBehaviour asagiBehaviour)
            {
                // The ghost starts inactive; OnPossessed reactivates it and moves it to the
                // default body when the ghost is possessed.
                asagiBehaviour.gameObject.SetActive(false);
            }

            PlayerOperationLocker = new LockerSubject();
            IsLiberationLocked = new LockerSubject(OnLiberationLocked);

            isInitialized = true;
        }

        private void OnLiberationLocked()
        {
            // Sends the player back to the default body from the ghost or a possessed object;
            // DefaultBody and None need nothing.
            if (PlayerOperationState == PlayerOperationStateType.Possessing ||
                PlayerOperationState == PlayerOperationStateType.DefaultGhost)
            {
                BackToDefaultBody();
            }
        }

        /// <summary>
        /// Order matters: a missing body or the None state drops the input; pause, a frozen game
        /// sequence or a running event script each return before the body receives anything;
        /// liberation and actions are checked last.
        /// </summary>
        private void UpdateInput(OperationInput input)
        {
            if (CurrentBody == null)
            {
                return;
            }

            if (PlayerOperationState == PlayerOperationStateType.None)
            {
                return;
            }

            if (PlayerOperationLocker.IsLocked)
            {
                input.Neutralize();
            }
            else
            {
                if (input.Pause.ButtonDown)
                {
                    PlayerSystem.TogglePause();
                    return;
                }

                if (TimeManager.IsGameSequenceFreezed) return;

                if (EventScriptPlayer.Instance.IsRunning) return;
            
                // Because of the else-if, pressing Act3 while liberation is locked falls through
                // to action handling, and a toggle consumes the frame without reaching the body.
                if (!IsLiberationLocked.IsLocked && input.Act3.ButtonDown)
                {
                    ToggleLiberation();
                    return;
                }
                else if (CurrentActionInfo != null)
                {
                    // A button-triggered action fires on its key's ButtonDown, then DisableButton
                    // is called on that button before the input reaches the body.
                    if (CurrentActionInfo.TriggedByButton && input.GetActButton(CurrentActionInfo.Key).ButtonDown)
                    {
                        CurrentActionInfo.Actable.Act();
                        input.GetActButton(CurrentActionInfo.Key).DisableButton();
                    }
                    else if (CurrentActionInfo.TriggedByTouch && !wasCurrentActionTriggeredByTouch)
                    {
                        CurrentActionInfo.Actable.Act();
                        wasCurrentActionTriggeredByTouch = true;
                    }
                }
            }

            CurrentBody.OperatePossessable(this, input);
        }

        /// <summary>
        /// DefaultBody goes to the ghost; the ghost and a possessed object both go back to the
        /// default body; None does nothing.
        /// </summary>
        private void ToggleLiberation()
        {
            switch (PlayerOperationState)
            {
                case PlayerOperationStateType.DefaultBody:
                    LeaveDefaultBodyAndOperateGhost();
                    break;

                case PlayerOperationStateType.DefaultGhost:
                    BackToDefaultBody();
                    break;

                case PlayerOperationStateType.Possessing:
                    BackToDefaultBody();
                    break;

                case PlayerOperationStateType.None:
                    break;
            }
        }

        public bool RequestStartPossession(IPossessable possessable)
        {
            // Possessing other objects starts only from the ghost; DefaultBody is the rollback, so
            // a refused target sends the player to the default body, not back to the ghost.
            if (PlayerOperationState != PlayerOperationStateType.DefaultGhost) return false;

            return LeaveCurrentBodyAndPossessBody(possessable, DefaultBody);
        }

        /// <summary>
        /// Returns false without acting when already in the default body; otherwise the current
        /// body is the rollback.
        /// </summary>
        private bool PossessDefaultBody()
        {
            if (PlayerOperationState == PlayerOperationStateType.DefaultBody)
            {
                Debug.Log(
                    $"{nameof(PossessDefaultBody)}() has been called but {nameof(PlayerSubject)} is {PlayerOperationState}. There are nothing to do.");
                return false;
            }

            return LeaveCurrentBodyAndPossessBody(DefaultBody);
        }

        private void LeaveDefaultBodyAndOperateGhost()
        {
            if (PlayerOperationState != PlayerOperationStateType.DefaultBody)
            {
                Debug.Log(
                    $"{nameof(LeaveDefaultBodyAndOperateGhost)}() has been called but {nameof(PlayerSubject)} is {PlayerOperationState}.");
                return;
            }

            LeaveCurrentBodyAndPossessBody(DefaultGhost);
        }

        public void BackToDefaultBody()
        {
            PossessDefaultBody();
        }

        /// <summary>
        /// Leaves the current body first and stops with false if it refuses, keeping that body. If
        /// the target refuses, it possesses rollbackTarget, which defaults to the body just left,
        /// and returns false. Example: from the ghost, RequestStartPossession passes DefaultBody,
        /// so a refusing target leaves the player in the default body.
        /// </summary>
        private bool LeaveCurrentBodyAndPossessBody(IPossessable target, IPossessable rollbackTarget = null)
        {
            try
            {
                var currentBody = CurrentBody;

                rollbackTarget = rollbackTarget ?? currentBody;

                PossessionOperatedBySelf = true;

                if (currentBody != null)
                {
                    var isSuccess = currentBody.Leave(this);
                    if (!isSuccess)
                    {
                        Debug.LogWarning(
                            $"{nameof(LeaveCurrentBodyAndPossessBody)}() has been called but current body refused to be left by PlayerSubject.");
                        return false;
                    }
                }

                var success = target.Possess(this);
                if (!success)
                {
                    Debug.LogWarning(
                        $"{nameof(LeaveCurrentBodyAndPossessBody)}() has been called but new body refused to be possessed by PlayerSubject.\n" +
                        $"PlayerSubject is trying to possess previous body.");
                    if (rollbackTarget != null)
                    {
                        var isRolledBack = rollbackTarget.Possess(this);
                        if (!isRolledBack)
                        {
                            Debug.LogWarning(
                                $"{nameof(LeaveCurrentBodyAndPossessBody)} failed to possess previous body.");
                        }

                        return false;
                    }
                }

                return true;
            }
            finally
            {
                // Runs on every exit, including exceptions, so OnKicked never sees a stale true.
                PossessionOperatedBySelf = false;
            }
        }

        public void UnbindPlayer()
        {
            // State goes to None first; if the body refuses to leave, CurrentBody stays set but
            // UpdateInput drops all input because of the None state.
            PlayerOperationState = PlayerOperationStateType.None;

            var currentBody = CurrentBody;
            if (currentBody != null)
            {
                var isSuccess = currentBody.Leave(this);
                if (!isSuccess)
                {
                    Debug.LogWarning(
                        $"{nameof(UnbindPlayer)}() has been called but current body refused to be left by PlayerSubject.");
                    return;
                }
            }

            CurrentBody = null;
        }

        public void OnAuthorityAcquired(IPossessable target)
        {
        }

        public void OnAuthorityLost(IPossessable target)
        {
        }

        public void OnPossessed(IPossessable target)
        {
            // A second possession without a kick in between is refused with a warning, so
            // CurrentBody is only replaced after being cleared.
            if (target == null) throw new ArgumentNullException();

            if (CurrentBody != null)
            {
                Debug.LogWarning($"{nameof(OnPossessed)}() has been called but PlayerSubject already has another body.");
                return;
            }

            CurrentBody = target;

            // If current body is not Asagi, visual effects might be required.
            if (isInitialized)
            {
                // Skipped during SetupPlayer's first possession, while isInitialized is still
                // false.
                if (CurrentBody != DefaultGhost)
                {
                    if (target is MonoBehaviour behaviour)
                    {
                        PlayerSystem.SpawnPossessionLine(behaviour.transform.position);
                    }
                }
            }

            // State follows from identity: the default body, the ghost, or any other object, which
            // counts as Possessing.
            if (CurrentBody == DefaultBody)
            {
                PlayerOperationState = PlayerOperationStateType.DefaultBody;

                PlayerSystem.DeactivatePossassableHighlight();
            }
            else if (CurrentBody == DefaultGhost)
            {
                PlayerOperationState = PlayerOperationStateType.DefaultGhost;

                PlayerSystem.ActivatePossassableHighlight();

                // OpenField is called with the default body's position, and the ghost is placed at
                // that same position.
                apField.OpenField(DefaultBody.Position, 7f);

                // Activate asagi
                if (DefaultGhost is MonoBehaviour asagiBehavior)
                {
                    asagiBehavior.gameObject.SetActive(true);

                    asagiBehavior.transform.position = DefaultBody.Position;
                }
            }
            else // Possessing other object
            {
                PlayerOperationState = PlayerOperationStateType.Possessing;

                PlayerSystem.DeactivatePossassableHighlight();

                CurrentBody.Highlight = 1f;
            }
        }

        public void OnKicked(IPossessable target)
        {
            // Kicks from anything other than CurrentBody are ignored with a warning.
            if (target == null) throw new ArgumentNullException();

            if (target != CurrentBody)
            {
                Debug.LogWarning($"{nameof(OnPossessed)} has been called from invalid {nameof(IPossessable)}.");
                return;
            }

            var previousState = PlayerOperationState;

            CurrentBody = null;

            PlayerOperationState = PlayerOperationStateType.None;

            // Leaving the ghost undoes OnPossessed: its GameObject is deactivated and CloseField
            // is called.
            if (previousState == PlayerOperationStateType.DefaultGhost)
            {
                if (DefaultGhost is MonoBehaviour behaviour)
                {
                    behaviour.gameObject.SetActive(false);
                }

                apField.CloseField();
            }
            else if (previousState == PlayerOperationStateType.Possessing && !PossessionOperatedBySelf)
            {
                // Only a kick the possessed object started itself (PossessionOperatedBySelf false)
                // sends the player back to the default body; during a switch the flag is true, so
                // no extra possession interrupts it.
                PossessDefaultBody();
            }
        }

        private IPossessable currentBody;

        public IPossessable CurrentBody
        {
            get => currentBody;
            private set
            {
                currentBody = value;
                onCurrentPossessableChanged.OnNext(currentBody);
            }
        }

        public IObservable<IPossessable> OnCurrentPossessableChanged => onCurrentPossessableChanged;

        private APField apField;

        protected PlayerSystem PlayerSystem => SubsystemManager.GetSystem<PlayerSystem>();

        private bool isInitialized;

        /// <summary>
        /// Debug menu buttons; Leave acts only from DefaultBody and otherwise just logs.
        /// </summary>
        public void OnGUIDebugMenuPage()
        {
            if (GUILayout.Button("Possess Yokaze"))
            {
                BackToDefaultBody();
            }

            if (GUILayout.Button("Leave"))
            {
                LeaveDefaultBodyAndOperateGhost();
            }
        }
    }
}
