/*
 * Defines data, created in the inspector, for a possessable item: an icon, a localized display
 * name and an operation guide made of key and description rows. Each guide row gets its key name
 * from one of two sources, chosen by a serialized mode: a KeyId that the PlayerSystem's main input
 * receiver turns into a physical key sprite, or a custom localized string.
 */
using ORLL.Unity;
using JalneNix.Operation;
using UniRx;
using UnityEngine;

namespace JalneNix
{
    /// <summary>
    /// インスペクタから作成できるPossessableInfo
    /// </summary>
    [CreateAssetMenu(fileName = "New PossessableInfo", menuName = "JalneNix/PossessableInfoAsset")]
    public class PossessableInfoAsset : ScriptableObject, IPossessableInfo
    {
        [SerializeField] private Sprite icon;
        [SerializeField] private ReactiveLocalizedString displayName;
        [SerializeField] private LocalizedOperationGuide guide;

        public IReadOnlyReactiveProperty<string> DisplayName => displayName;
        public Sprite Icon => icon;
		
        public IOperationGuide Guide => guide;
    }
    
    /// <summary>
    /// インスペクタから作成できるOperationGuide
    /// </summary>
    [System.Serializable]
    public class LocalizedOperationGuide : IOperationGuide
    {
        [SerializeField] private LocalizedOperationGuideItem[] guideItems;
        public System.Collections.Generic.IEnumerable<IOperationGuideItem> GuideItems => guideItems;
    }

    [System.Serializable]
    public class LocalizedOperationGuideItem : IOperationGuideItem
    {
        [SerializeField] private LocalizedOperationGuideItemKeyNameMode keyNameMode;
        [SerializeField] private KeyId keyNameId;
        [SerializeField] private ReactiveLocalizedString keyNameCustom;
        [SerializeField] private ReactiveLocalizedString description;

        public IReadOnlyReactiveProperty<string> KeyName
        {
            get
            {
                switch (keyNameMode)
                {
                    case LocalizedOperationGuideItemKeyNameMode.UseId:
                        // GetSystem throws InvalidOperationException until SubsystemManager is
                        // initialized, so UseId rows can only be read after startup.
                        var inputReceiver = SubsystemManager.GetSystem<PlayerSystem>().InputReceiverMain;
                        // The source Subject never emits, so the key name is fixed when the getter
                        // is called and does not follow later changes. Each access builds a new
                        // property.
                        return new ReadOnlyReactiveProperty<string>(new Subject<string>(), inputReceiver.GetPhysicalKeySprite(keyNameId));
                    case LocalizedOperationGuideItemKeyNameMode.Custom:
                        return keyNameCustom;
                    default:
                        // Reached only when the serialized mode matches neither enum member, such
                        // as a stray integer value.
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        public IReadOnlyReactiveProperty<string> Description => description;

        public enum LocalizedOperationGuideItemKeyNameMode
        {
            UseId,
            Custom
        }
    }
}
