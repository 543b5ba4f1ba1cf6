/*
 * A non-generic, serializable subclass of AssetReferenceT, so fields can hold a typed Addressables
 * reference to an EventScriptAsset by GUID.
 */
using Ixrolor;
using System;
using UnityEngine.AddressableAssets;


namespace JalneNix.Ixrolor
{
    [Serializable]
    public class AssetReferenceEventScriptAsset : AssetReferenceT<EventScriptAsset>
    {
        public AssetReferenceEventScriptAsset(string guid) : base(guid)
        {
        }
    }
}
