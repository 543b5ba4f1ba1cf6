/*
 * MonoBehaviour that runs a graph asset in the scene and also acts as the resolver for its exposed
 * references. Start builds a runner over a clone of the asset's graph, LateUpdate advances it each
 * frame and then raises OnGraphUpdated, and OnDestroy disposes it so its state group lock is
 * released. Scene objects are looked up by id in a serialized list that SetReferenceValue,
 * GetReferenceValue and ClearReferenceValue maintain.
 */
using System.Collections.Generic;
using System.Linq;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LogicGraphs
{
    
    public class LogicGraphHost : MonoBehaviour, IExposedPropertyTable
    {
        [SerializeField]
        private LogicGraphAsset graphAsset;
        [SerializeField]
        private StateGroupType stateGroupType;
        /// <summary>
        /// Id for the ThisComponent state group, generated once and then kept by serialization.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string stateGroupId = System.Guid.NewGuid().ToString();

        [SerializeField] private List<ExposedReferenceEntry> exposedReferences;

        public LogicGraphAsset GraphAsset => graphAsset;

        public enum StateGroupType
        {
            ThisComponent,
            GraphAsset
        }

        [System.Serializable]
        class ExposedReferenceEntry
        {
            [SerializeField] private PropertyName id;

            [SerializeField] private Object target;


            public PropertyName Id => id;

            public Object Target
            {
                get => target;
                set => target = value;
            }

            public ExposedReferenceEntry(PropertyName id, Object target)
            {
                this.id = id;
                this.target = target;
            }
        }
        
        public delegate void GraphUpdatedDelegate(LogicGraph graph);

        public event GraphUpdatedDelegate OnGraphUpdated;

        protected LogicGraphRunner Runner { get; set; }
        
        /// <summary>
        /// ThisComponent gives each host its own group; GraphAsset makes every host using the same
        /// asset share one group of saved values.
        /// </summary>
        protected string StateGroup => stateGroupType == StateGroupType.ThisComponent ? stateGroupId : graphAsset.StateGroupId;

        protected virtual ILogicGraphStateStore GetStateStore() => StandardStateStore.Instance;

        protected virtual void Start()
        {
            // If the runner constructor throws because its lock is refused, Runner stays null and
            // LateUpdate does nothing.
            Runner = new LogicGraphRunner(graphAsset.Clone().Graph, this, GetStateStore(), StateGroup);
        }

        protected virtual void LateUpdate()
        {
            if (Runner != null)
            {
                Runner.Update();
                OnGraphUpdated?.Invoke(Runner.Graph);
            }
        }

        protected void OnDestroy() => Runner?.Dispose();

        public void SetReferenceValue(PropertyName id, Object value)
        {
            ExposedReferenceEntry entry = null;
            // Linear search by id; an existing entry is updated in place, otherwise a new one is
            // appended, so this method never adds a second entry for an id.
            foreach (var exposedReferenceEntry in exposedReferences)
            {
                if (exposedReferenceEntry.Id == id)
                {
                    entry = exposedReferenceEntry;
                    break;
                }
            }

            if (entry != null)
            {
                entry.Target = value;
                return;
            }

            exposedReferences.Add(new ExposedReferenceEntry(id, value));
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            ExposedReferenceEntry entry = null;
            foreach (var exposedReferenceEntry in exposedReferences)
            {
                if (exposedReferenceEntry.Id == id)
                {
                    entry = exposedReferenceEntry;
                    break;
                }
            }

            // When no entry has this id, idValid is false and null is returned.
            idValid = entry != null;

            return entry?.Target;
        }

        public void ClearReferenceValue(PropertyName id)
        {
            var item = exposedReferences.FirstOrDefault(e => e.Id == id);
            if (item != null) exposedReferences.Remove(item);
        }
    }
}
