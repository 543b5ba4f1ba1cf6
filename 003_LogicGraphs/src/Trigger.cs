/*
 * Output node that invokes onTriggered, passing the resolver, when its first input link goes from
 * false to true between output passes.
 */
using System;
using System.Linq;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LogicGraphs
{
    public class Trigger : LogicGraphNode, IOutputNode
    {
        [SerializeField]
        private bool triggerOnStartup;
        
        [SerializeField] private ExposedUnityEvent onTriggered;
        
        [NonSerialized]
        private bool prevValue;

        public Trigger() => ports = new []{ new LogicGraphPort(PortType.Input, "Input", 1) };

        private LogicGraphPort InputPort => ports[0];
        
        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
            => throw new ArgumentException();

        public void EvaluateOutput(IEvaluationContext context, bool isStateRestoration)
        {
            // On the restoration pass prevValue becomes the opposite of triggerOnStartup: with
            // triggerOnStartup true it is false, so an input already true at startup fires once;
            // otherwise it is true, which suppresses that.
            if(isStateRestoration) prevValue = !triggerOnStartup;
            
            bool current = InputPort.Others?.FirstOrDefault()?.GetValue(context) ?? false;

            if (!prevValue && current)
            {
                onTriggered.Invoke(context.Resolver);
            }

            prevValue = current;

        }
    }

}
