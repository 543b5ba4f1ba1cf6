/*
 * Builds the graph runner only when Initialize is called, since Start is left empty. The runner
 * works on a clone of the graph asset and keeps its state in the save system's game context store;
 * if that store cannot be reached, it throws.
 */
using Cysharp.Threading.Tasks;
using LogicGraphs;
using UnityEngine;
using UnityEngine.Events;

namespace JalneNix.LogicGraphs
{
    public class
        JalneNixLogicGraphHost : LogicGraphHost, IInitializable
    {
        protected override ILogicGraphStateStore GetStateStore()
        {
            return SubsystemManager.GetSystem<SaveSystem>()?.GameContext?.LogicGraphStateStore ??
                   throw new System.NullReferenceException("LogicGraphStateStore is null.");
        }

        protected override void Start()
        {
        }

        public UniTask Initialize()
        {
            Runner = new LogicGraphRunner(GraphAsset.Clone().Graph, this, GetStateStore(), StateGroup);

            return UniTask.CompletedTask;
        }
    }
}
