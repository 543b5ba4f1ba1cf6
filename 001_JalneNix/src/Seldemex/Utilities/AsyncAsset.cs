/*
 * Holds an asset that is either given directly or loaded on demand through Addressables.
 * MessagePack serializes it as only its GUID string under key 0. RequestAsset returns the held
 * object when present. Otherwise it starts a load wrapped in AsyncLazy, so callers that arrive
 * while isLoading is set await that same load instead of starting another.
 */
using UnityEngine;

using MessagePack;
using UnityEngine.AddressableAssets;
using Cysharp.Threading.Tasks;


namespace Seldemex.Utilities
{
    [MessagePackObject]
    public class AsyncAsset<T> where T : Object
    {
        private AssetReferenceT<T> _AssetReference;

        private T LoadedAsset;

        [Key(0)]
        public string AssetGuid
        {
            // Null when the instance was built from a static object, or when the runtime key is
            // not a string.
            get => _AssetReference?.RuntimeKey as string;
            set => _AssetReference = new AssetReferenceT<T>(value);
        }

        private bool isLoading = false;

        private AsyncLazy addressableAssetLoadingTask;


        public AsyncAsset(AssetReferenceT<T> assetReference)
        {
            _AssetReference = assetReference;
        }

        [SerializationConstructor]
        public AsyncAsset(string assetGuid)
        {
            AssetGuid = assetGuid;
        }

        public AsyncAsset(T staticObject)
        {
            LoadedAsset = staticObject;
        }


        public async UniTask<T> RequestAsset()
        {
            // With T constrained to UnityEngine.Object, this uses Unity's equality check, so a
            // destroyed asset counts as null and triggers a new load.
            if (LoadedAsset == null)
            {
                if (isLoading)
                {
                    await addressableAssetLoadingTask;
                }
                else
                {
                    addressableAssetLoadingTask = LoadAddressableAsset().ToAsyncLazy();
                    await addressableAssetLoadingTask;
                }
            }

            return LoadedAsset;
        }

        private async UniTask LoadAddressableAsset()
        {
            isLoading = true;
            // Without an asset reference the result is null, and each later request starts another
            // load.
            LoadedAsset = _AssetReference != null ? await _AssetReference.LoadAssetAsync() : null;
            isLoading = false;
        }
    }
}
