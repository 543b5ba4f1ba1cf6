/*
 * Wraps an EventScript in an asset that can be created from the editor menu, and adds a typed
 * Addressables reference so other objects can point to that asset and load it.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace JalneNix.EventSystem
{
    [CreateAssetMenu(fileName = "Event00000", menuName = "JalneNix/Event Asset")]
    public class EventAsset : ScriptableObject
    {
        [SerializeField]
        EventScript _Script;
        public EventScript Script => _Script;
    }

    [Serializable]
    public class AssetReferenceEventAsset : AssetReferenceT<EventAsset>
    {
        public AssetReferenceEventAsset(string guid) : base(guid)
        {
        }
    }
}
