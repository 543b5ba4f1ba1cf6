/*
 * Connects two ports by their string ids; LogicGraph resolves both ids and links the two ports to
 * each other.
 */
using System;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class LogicGraphEdge
    {
        [SerializeField] private string portIdFrom;
        [SerializeField] private string portIdTo;

        public string PortIdFrom => portIdFrom;

        public string PortIdTo => portIdTo;
    }
}
