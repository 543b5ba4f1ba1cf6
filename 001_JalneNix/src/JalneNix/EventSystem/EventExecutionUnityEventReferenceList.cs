/*
 * Key-to-UnityEvent pairs set in the inspector and kept in a reorderable list.
 */
using Malee.List;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class EventExecutionUnityEventReference
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the names Key and Event load into these
        /// private fields.
        /// </summary>
        [FormerlySerializedAs("Key")]
        [SerializeField] string _Key;
        [FormerlySerializedAs("Event")]
        [SerializeField] UnityEvent _Event;

        public string Key => _Key;
        public UnityEvent Event => _Event;
    }

    [Serializable]
    public class EventExecutionUnityEventReferenceList : ReorderableArray<EventExecutionUnityEventReference>
    {
    }
}
