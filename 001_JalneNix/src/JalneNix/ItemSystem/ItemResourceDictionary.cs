/*
 * ScriptableObject asset, created from the JalneNix asset menu, that holds an inspector-edited
 * list of ItemResource entries and exposes it read-only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace JalneNix.ItemSystem
{
    [CreateAssetMenu(fileName = "ItemResourceDictionary", menuName = "JalneNix/ItemResourceDictionary")]
    public class ItemResourceDictionary : ScriptableObject
    {
        [SerializeField] private List<ItemResource> _Resources = new List<ItemResource>();

        public IReadOnlyList<ItemResource> Resources => _Resources;
    }
}
