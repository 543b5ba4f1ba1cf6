/*
 * Sends the value of its first input link to ILogicGraphOutputTarget components on every object in
 * its targets array, passing the restoration flag through to ApplyLogicState. The input is read
 * once and one reused event carries it to all targets, so every target gets the same value in a
 * cycle.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class SceneOutputMultiple : LogicGraphNode, IOutputNode
    {
        [SerializeField] private ExposedReferenceContainerGameObject[] targets;
        private LogicGraphOutputEventData tempEvent;

        public SceneOutputMultiple()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Input, "Value", 1)
            };
        }

        private LogicGraphPort InputPort => ports[0];

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort) =>
            throw new ArgumentException();


        public void EvaluateOutput(IEvaluationContext context, bool isStateRestoration)
        {
            // An unlinked input counts as false.
            var input = InputPort.Others.FirstOrDefault()?.GetValue(context) ?? false;

            // Created on first use with EventSystem.current as it is at that moment; after that
            // only its value changes.
            if (tempEvent == null) tempEvent = new LogicGraphOutputEventData(EventSystem.current, input);
            tempEvent.Value = input;

            ExecuteEvents.EventFunction<ILogicGraphOutputTarget> target = null;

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

            // Targets are dispatched in array order, and each entry's reference is resolved
            // through the runner's resolver.
            foreach (var t in targets)
            {
                ExecuteEvents.Execute(
                    t.Target.Resolve(context.Resolver),
                    tempEvent,
                    target);
            }

        }
    }
}
