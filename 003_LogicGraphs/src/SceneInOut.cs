/*
 * Mirrors a scene object's logical state: during state evaluation it reads the value from an
 * ILogicGraphInputSource component on the resolved source object, and during output it sends that
 * value to ILogicGraphOutputTarget components on the target and, when autoReflect is set, back to
 * the source. EvaluatePort always throws, so no other node can read its value, and saveState
 * decides whether the value is stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class SceneInOut : LogicGraphNode, IStateNode, IOutputNode
    {
        [SerializeField] private bool defaultValue;

        [SerializeField] private bool autoReflect = true;
        [SerializeField] private bool saveState = true;

        [SerializeField] private ExposedReference<GameObject> source;
        [SerializeField] private ExposedReference<GameObject> target;

        private LogicGraphOutputEventData tempEventData;

        protected override void OnRuntimeInitialize() => State.Value = defaultValue;

        private NodeState State { get; } = new NodeState("state");

        public IEnumerable<NodeState> StatesToSave
        {
            get
            {
                if (!saveState) yield break;
                yield return State;
            }
        }

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort) =>
            throw new ArgumentException();

        public void EvaluateState(IEvaluationContext context)
        {
            // Resolution goes through the runner's resolver, which is the host's exposed reference
            // list; the restoration pass skips state evaluation, so the loaded or default value is
            // sent instead.
            State.Value = source.Resolve(context.Resolver).GetComponent<ILogicGraphInputSource>().FetchLogicState();
        }

        public void EvaluateOutput(IEvaluationContext context, bool isStateRestoration)
        {
            var s = State.Value;

            // The event object is created once and reused, with only its value changed on each
            // call.
            if (tempEventData == null) tempEventData = new LogicGraphOutputEventData(EventSystem.current, false);
            tempEventData.Value = s;

            ExecuteEvents.EventFunction<ILogicGraphOutputTarget> target = null;

            // The restoration flag is fixed inside the delegate and passed as the second argument
            // of ApplyLogicState, so targets get true only during the constructor's pass.
            if (isStateRestoration)
                target = delegate(ILogicGraphOutputTarget output, BaseEventData eventData)
                {
                    if (eventData is LogicGraphOutputEventData data)
                        output.ApplyLogicState(data.Value, true);
                };
            else
                target = delegate(ILogicGraphOutputTarget output, BaseEventData eventData)
                {
                    if (eventData is LogicGraphOutputEventData data)
                        output.ApplyLogicState(data.Value, false);
                };

            var to = this.target.Resolve(context.Resolver);
            // The Unity null check skips dispatch when the reference does not resolve to a live
            // object.
            if (to)
                ExecuteEvents.Execute(
                    to,
                    tempEventData,
                    target);

            if (autoReflect)
            {
                var inView = source.Resolve(context.Resolver);

                if (inView)
                    ExecuteEvents.Execute(
                        inView,
                        tempEventData,
                        target);
            }
        }
    }
}
