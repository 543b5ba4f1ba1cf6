/*
 * Serializable speaker data. Each SpeakerInfo has a lookup key, a fallback display name and keyed
 * faces. Each face refers to a sprite through Addressables, so it is loaded only when a message
 * needs it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class SpeakerInfo
    {
        [SerializeField] string _Key;
        [SerializeField] string _DefaultName;

        [SerializeField] List<FaceGraphic> _FaceGraphics; 

        public string Key => _Key;
        public string DefaultName => _DefaultName;
        public IList<FaceGraphic> FaceGraphics => _FaceGraphics;
    }

    [Serializable]
    public class FaceGraphic
    {
        [SerializeField] string _Key;
        [SerializeField] AssetReferenceSprite _Sprite;

        public string Key => _Key;
        public AssetReferenceSprite Sprite => _Sprite;
    }
}
