/*
 * Bundles what a running event needs: keyed objects and UnityEvents set in the inspector, a freeze
 * flag, and runtime links to the environment, the host and the running list.
 */
using Malee.List;
using System;
using UnityEngine;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class EventExecutionContext
    {
        [SerializeField] bool _FreezeGameSequence = true;

        [SerializeField, ReorderableAttribute] EventExecutionReferenceList references;
        [SerializeField, ReorderableAttribute] public EventExecutionUnityEventReferenceList UnityEventReferences;

        public bool FreezeGameSequence => _FreezeGameSequence;
        public EventExecutionReferenceList References => references;
        public EventPlayingEnvironment PlayingEnvironment { get; set; }
        public FieldEvent EventPlayingHost { get; set; }
        /// <summary>
        /// The attribute targets the property's backing field, so the list that
        /// EventCommandList.Play assigns is never saved with the asset.
        /// </summary>
        [field: NonSerialized]
        public EventCommandList EventCommandList {get; set; }
    }
}
