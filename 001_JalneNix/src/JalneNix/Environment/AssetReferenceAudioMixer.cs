/*
 * Typed Addressables reference that accepts only AudioMixer assets, serializable for Inspector
 * fields.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;

namespace JalneNix.Environment
{
    [Serializable]
    public class AssetReferenceAudioMixer : AssetReferenceT<AudioMixer>
    {
        public AssetReferenceAudioMixer(string guid) : base(guid)
        {
        }
    }
}
