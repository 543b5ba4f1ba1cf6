/*
 * Serializable pair of a display name and an addressable sprite reference, edited in the Unity
 * inspector and exposed read-only.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Seldemex.Utilities;
using System;

namespace JalneNix.ItemSystem
{
    [Serializable]
    public class ItemResource
    {
        [SerializeField] private string _Name;
        [SerializeField] private AssetReferenceSprite _IconAsset;


        public string Name => _Name;
        public AssetReferenceSprite IconAsset => _IconAsset;
    }
}
