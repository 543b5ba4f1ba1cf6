/*
 * Asset holding the SpeakerInfo entries that the dialogue player searches. Entries stay in list
 * order, and a lookup takes the first entry whose key matches.
 */
using Malee.List;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalneNix.EventSystem
{
    [CreateAssetMenu(fileName = "SpeakerInfoDictionary", menuName = "JalneNix/SpeakerInfoDictionary")]
    public class SpeakerInfoDictionary : ScriptableObject
    {
        [ReorderableAttribute]
        [SerializeField] SpeakerInfoList _SpeakerInfoList;

        public IList<SpeakerInfo> SpeakerInfoList => _SpeakerInfoList;
    }

    [Serializable]
    public class SpeakerInfoList : ReorderableArray<SpeakerInfo>
    {
        
    }
}
