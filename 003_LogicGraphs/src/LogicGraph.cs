/*
 * Holds the serialized nodes and edges of one graph and prepares them for evaluation: each node
 * binds its ports as their parent, then every port's list of linked ports is rebuilt from the
 * edges, which are stored only as pairs of port ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class LogicGraph
    {
        /// <summary>
        /// SerializeReference keeps the concrete node subclass of each list entry.
        /// </summary>
        [SerializeReference] private List<LogicGraphNode> nodes = new List<LogicGraphNode>();

        [SerializeField] private List<LogicGraphEdge> edges;

        private readonly List<LogicGraphPort> tempPorts = new List<LogicGraphPort>();

        public IList<LogicGraphNode> Nodes => nodes;

        public IList<LogicGraphEdge> Edges => edges;

        public void RuntimeInitialize()
        {
            InitializeNodes();
            InjectEdges();
        }

        private void InitializeNodes()
        {
            foreach (var n in Nodes) n.RuntimeInitialize();
        }

        private void InjectEdges()
        {
            tempPorts.Clear();
            tempPorts.AddRange(Nodes.SelectMany(n => n.Ports));

            // Links are cleared first, so running the injection again does not add duplicates.
            foreach (var port in tempPorts) port.ClearOthers();

            foreach (var edge in edges)
            {
                LogicGraphPort from = null;
                LogicGraphPort to = null;
                // Each edge scans every port for both ids; an edge whose ids match no port links
                // nothing, and links are added both ways so each end sees the other.
                foreach (var port in tempPorts)
                {
                    if (port.PortId == edge.PortIdFrom)
                        from = port;
                    else if (port.PortId == edge.PortIdTo) to = port;

                    if (from != null && to != null)
                    {
                        from.AddOther(to);
                        to.AddOther(from);
                        break;
                    }
                }
            }
        }
    }
}
