/*
 * Output node that sends the value of its first input link to ILogicGraphOutputTarget components
 * on one resolved target object each time outputs are evaluated. An unlinked input sends false,
 * and the restoration flag is passed through to ApplyLogicState.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class SceneOutput : LogicGraphNode, IOutputNode
    {
        [SerializeField] private ExposedReference<GameObject> target;
        private LogicGraphOutputEventData tempEvent;

        public SceneOutput()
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
            var input = InputPort.Others.FirstOrDefault()?.GetValue(context) ?? false;

            var c = this.target.Resolve(context.Resolver);

            // One event object is reused, and EventSystem.current is captured only when that
            // object is first created.
            if (tempEvent == null) tempEvent = new LogicGraphOutputEventData(EventSystem.current, input);
            tempEvent.Value = input;

            ExecuteEvents.EventFunction<ILogicGraphOutputTarget> target = null;

            // The two delegates differ only in the flag passed to ApplyLogicState: true for the
            // constructor's restoration pass and false in Update.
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


            // Execute calls the delegate on each component of the object that implements
            // ILogicGraphOutputTarget.
            ExecuteEvents.Execute(
                c,
                tempEvent,
                target);
        }
    }
}
