/*
 * Shows or hides its GameObject depending on where the current scenario stands between two
 * serialized scenario states. Initialize parses the two strings. It subscribes to value changes of
 * each parsed state's in-game source, then evaluates once so the initial visibility is set right
 * away. OnConditionUpdated is the single evaluation path for both the first call and every later
 * change notification. An empty or unparseable setting leaves that side unconstrained.
 */
using System;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using ORLL.Unity;
using TMPro;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace JalneNix
{
    public class ActivateByScenarioState : MonoBehaviour, IInitializable, ILoggerSubject
    {
        /// <summary>
        /// Lower bound. The object becomes active once the game's current state reaches or passes
        /// this value. Leave it empty to have no lower bound.
        /// </summary>
        [SerializeField, ScenarioStateSelector] private string activateAfter;
        /// <summary>
        /// Upper bound. The object stays active only while the game's current state is still below
        /// this value.
        /// </summary>
        [SerializeField, ScenarioStateSelector] private string activateUntil;

        /// <summary>
        /// Parsed form of activateAfter. It stays null when the string is empty, so the lower bound
        /// is treated as already met.
        /// </summary>
        [NonSerialized] private ScenarioState activateAfterState;
        [NonSerialized] private ScenarioState activateUntilState;

        public UniTask Initialize()
        {
            // initialize after条件
            if (!string.IsNullOrEmpty(activateAfter))
            {
                if (ScenarioState.TryParse(activateAfter, out activateAfterState))
                {
                    // SourceInGameContext is the live state this bound is compared against. Its
                    // change stream is what triggers re-evaluation.
                    ScenarioState source = activateAfterState.SourceInGameContext;
                    if (source != null)
                    {
                        // AddTo ties the subscription to this component's lifetime, so callbacks
                        // stop when it is destroyed.
                        source.OnValueChanged.Subscribe(_ => OnConditionUpdated()).AddTo(this);
                    }
                }
                else
                {
                    ODebug.LogWarning(this, "ScenarioState (ActivateAfter) のパースに失敗しました");
                }
            }

            // initialize until条件
            if (!string.IsNullOrEmpty(activateUntil))
            {
                if (ScenarioState.TryParse(activateUntil, out activateUntilState))
                {
                    // This skips a second subscription when both bounds watch the same source.
                    // Otherwise one change would run OnConditionUpdated twice.
                    if (activateAfterState == null ||
                        activateAfterState.SourceInGameContext != activateUntilState.SourceInGameContext)
                    {
                        ScenarioState source = activateUntilState.SourceInGameContext;
                        if (source != null)
                        {
                            source.OnValueChanged.Subscribe(_ => OnConditionUpdated())
                                .AddTo(this);
                        }
                    }
                }
                else
                {
                    ODebug.LogWarning(this, "ScenarioState (ActivateUntil) のパースに失敗しました");
                }
            }

            // Evaluates once right away, because the subscriptions only fire on later changes.
            OnConditionUpdated();

            return UniTask.CompletedTask;
        }

        private void OnConditionUpdated()
        {
            // Starts as true, so a missing bound or a failed comparison counts as satisfied rather
            // than hiding the object.
            var isActive = true;

            if (activateAfterState != null && activateAfterState.SourceInGameContext != null)
            {
                try
                {
                    // The lower bound holds when the configured state is less than or equal to the
                    // live one. Given after = A and until = B, the object is active for A <=
                    // current < B.
                    isActive = activateAfterState <= activateAfterState.SourceInGameContext;
                }
                catch (Exception ex)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {ex}");
                }
            }

            var isValidInUntil = true;
            if (activateUntilState != null && activateUntilState.SourceInGameContext != null)
            {
                try
                {
                    // This comparison is strict, so the object turns off as soon as the live state
                    // equals activateUntil.
                    isValidInUntil = activateUntilState > activateUntilState.SourceInGameContext;
                }
                catch (Exception ex)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {ex}");
                }
            }

            isActive &= isValidInUntil;

            // Unity's destroyed-object check. A change notification can arrive after the component
            // is gone, and SetActive would then fail.
            if (this)
            {
                ODebug.Log(this, $"IsActive: {isActive}", this);
                gameObject.SetActive(isActive);
            }
            else
            {
                ODebug.LogWarning(this, "This FieldEvent is already destroyed!");
            }
        }

        public string LoggerName => "ActivateByScenarioState";
    }
}
