/*
 * Speaker data for dialogue whose face sprites are Addressables loaded on demand. Display names
 * prefer a localized string and fall back to a plain one. Face lookups match entries by name, and
 * a face entry may also override the dialogue scroll switch returned through GetCustomParam.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AK.Wwise;
using Cysharp.Threading.Tasks;
using Ixrolor.Dialog;
using ORLL.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace JalneNix.Ixrolor
{
    [System.Serializable]
    public class AddressableSpeakerInfo : ISpeakerInfo
    {
        [SerializeField] private string name;
        [SerializeField] private string displayName;
        [SerializeField] private LocalizedString displayNameLocalized;
        [SerializeField] private Switch defaultDialogScrollSwitch;
        [SerializeField] private AddressableSpeakerInfoFaceSpriteEntry[] faceSprites;

        public static readonly string p_DialogScrollSwitch = "DialogScrollSwitch";

        /// <summary>
        /// Handle and entry of the most recent face load; together they form a one-entry cache, so
        /// this object holds at most one face sprite handle at a time.
        /// </summary>
        [System.NonSerialized]
        private AsyncOperationHandle<Sprite> lastFaceSprite;
        [System.NonSerialized]
        private AddressableSpeakerInfoFaceSpriteEntry lastEntry;

        public string Name => name;

        public string DisplayName
        {
            get
            {
                // Initialization is attempted on every read until the string is prepared; until
                // then the unlocalized displayName is returned.
                if (!displayNameLocalized.IsPrepared)
                {
                    displayNameLocalized.Initialize(_ => { });
                }

                return displayNameLocalized.IsPrepared ? displayNameLocalized.Text : displayName;
            }
        }

        public async Task<Sprite> GetFaceSpriteAsync(string face, CancellationToken cancellationToken)
        {
            var entry = faceSprites.FirstOrDefault(e => e.name == face);
            // Unknown faces, or entries without a valid asset key, yield null without touching the
            // cache.
            if (entry?.sprite == null || !entry.sprite.RuntimeKeyIsValid())
            {
                return null;
            }

            if (lastEntry != null)
            {
                // A cached result is reused only once its load has finished; a pending load of the
                // same face is released and started again.
                if (lastEntry == entry && lastFaceSprite.IsDone)
                {
                    return lastFaceSprite.Result;
                }
                else
                {
                    Addressables.Release(lastFaceSprite);
                }
            }
            
            lastEntry = entry;
            lastFaceSprite = entry.sprite.LoadAssetAsync();

            return await lastFaceSprite;
        }

        public System.Collections.Generic.IEnumerable<string> Faces => faceSprites.Select(e => e.name);

        public T GetCustomParam<T>(string name, string face)
        {
            // Only the scroll switch is supported. A face entry's switch wins when valid,
            // otherwise the speaker default is used; any other name or type gives default(T).
            if (name == p_DialogScrollSwitch && typeof(T) == typeof(Switch))
            {
                var entry = faceSprites.FirstOrDefault(e => e.name == face);
                return (T)System.Convert.ChangeType(
                    entry?.dialogScrollSwitch.IsValid() == true ? entry.dialogScrollSwitch : defaultDialogScrollSwitch,
                    typeof(T));
            }

            return default;
        }
    }


    [System.Serializable]
    public class AddressableSpeakerInfoFaceSpriteEntry
    {
        [SerializeField] public string name;
        [SerializeField] public AssetReferenceSprite sprite;
        [SerializeField] public AK.Wwise.Switch dialogScrollSwitch;
    }
}
