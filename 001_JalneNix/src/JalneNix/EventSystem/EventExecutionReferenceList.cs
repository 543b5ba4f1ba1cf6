/*
 * Key-to-object pairs set in the inspector and held in a ReorderableArray for editing.
 */
using Malee.List;
using System;
using UnityEngine;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class EventExecutionReference
    {
        [SerializeField] public string Key;
        [SerializeField] public UnityEngine.Object Value;
    }

    [Serializable]
    public class EventExecutionReferenceList : ReorderableArray<EventExecutionReference>
    {
    }
}
