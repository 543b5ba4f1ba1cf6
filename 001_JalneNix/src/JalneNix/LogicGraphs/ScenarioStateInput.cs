/*
 * A logic graph input node with a single output port. It evaluates to true while the game
 * context's scenario state is at or after the after bound and before the until bound. Both bounds
 * are parsed from strings once at runtime initialization. An empty string leaves its bound at the
 * default, which means no limit. Parse and comparison failures are logged, not thrown.
 */
using System;
using LogicGraphs;
using UnityEngine;

namespace JalneNix.LogicGraphs
{
    public class ScenarioStateInput : LogicGraphNode, ILoggerSubject
    {
        public ScenarioStateInput()
        {
            ports = new[] { new LogicGraphPort(global::LogicGraphs.PortType.Output, "Fulfilled", -1) };
        }

        [SerializeField] [ScenarioStateSelector]
        private string after;

        [SerializeField] [ScenarioStateSelector]
        private string until;

        [NonSerialized]
        private ScenarioState afterState;

        [NonSerialized]
        private ScenarioState untilState;

        private LogicGraphPort OutputPort => ports[0];

        protected override void OnRuntimeInitialize()
        {
            if (!string.IsNullOrEmpty(after) && !ScenarioState.TryParse(after, out afterState))
            {
                ODebug.LogWarning(this, $"ScenarioStateのパースに失敗しました。: {after}");
            }

            if (!string.IsNullOrEmpty(until) && !ScenarioState.TryParse(until, out untilState))
            {
                ODebug.LogWarning(this, $"ScenarioStateのパースに失敗しました。: {until}");
            }
        }

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            // This node has only one port, so asking for any other port throws ArgumentException.
            if (outputPort != OutputPort) throw new ArgumentException();
            
            // Both flags start true, so a bound that is unset, has no game context source, or
            // fails to compare does not restrict the result.
            bool a = true, u = true;

            if (afterState != default && afterState.SourceInGameContext != null)
            {
                try
                {
                    // True once the current state has reached or passed after. For example, with
                    // after set to an earlier chapter and the game now later, a stays true.
                    a = (afterState <= afterState.SourceInGameContext);
                }
                catch (Exception e)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {e}");
                }
            }

            if (untilState != default && untilState.SourceInGameContext != null)
            {
                try
                {
                    // True while the current state is still strictly before until; reaching until
                    // turns the output false.
                    u = (untilState > untilState.SourceInGameContext);
                }
                catch (Exception e)
                {
                    ODebug.LogWarning(this, $"ScenarioStateの比較に失敗しました。: {e}");
                }
            }

            // Both conditions must hold, so with both bounds set the port is true only inside the
            // half-open range from after up to, but not including, until.
            return a && u;
        }

        public string LoggerName => "ScenarioStateInput";
    }
}
