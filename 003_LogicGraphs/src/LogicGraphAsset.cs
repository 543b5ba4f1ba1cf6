/*
 * Asset that stores one graph and a state-group id that is generated when the asset is created and
 * then kept by serialization; Clone instantiates a copy, so runtime linking and state changes
 * touch that copy instead of the asset.
 */
using System;
using UnityEngine;

namespace LogicGraphs
{
    [CreateAssetMenu(fileName = "New LogicGraph", menuName = "Logic Graphs/Logic Graph Asset")]
    public class LogicGraphAsset : ScriptableObject
    {
        [SerializeField]
        [HideInInspector]
        private string stateGroupId = Guid.NewGuid().ToString();
        
        [SerializeReference] LogicGraph graph = new LogicGraph();

        public string StateGroupId => stateGroupId;

        public LogicGraph Graph => graph;

        public LogicGraphAsset Clone() => Instantiate(this);

    }
}
