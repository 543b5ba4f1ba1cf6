/*
 * Outputs the bool fetched from an ILogicGraphInputSource component on the resolved source object;
 * the base-class result cache limits this to one fetch per cycle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    public class SceneInput : LogicGraphNode
    {
        [SerializeField] private ExposedReference<GameObject> source;

        public SceneInput()
        {
            ports = new[]
            {
                new LogicGraphPort(PortType.Output, "Value", -1)
            };
        }

        private LogicGraphPort OutputNode => ports[0];

        protected override bool EvaluatePort(IEvaluationContext context, LogicGraphPort outputPort)
        {
            if (outputPort == OutputNode)
                return source.Resolve(context.Resolver).GetComponent<ILogicGraphInputSource>().FetchLogicState();

            throw new ArgumentException();
        }
    }
}
