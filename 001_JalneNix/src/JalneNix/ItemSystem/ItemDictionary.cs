/*
 * A ScriptableObject asset holding the item definitions that ItemFactory looks up by name. Each
 * entry is serialized in two ways. Unity stores the private backing fields for the inspector,
 * while the public properties carry integer MessagePack keys so an entry can also be written as
 * data. The icon travels through MessagePack as a GUID string, which is turned back into an
 * addressable sprite reference and wrapped in an AsyncAsset on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using MessagePack;
using Malee.List;
using ORLL.Unity;
using Seldemex.Utilities;

namespace JalneNix.ItemSystem
{
    [CreateAssetMenu(fileName = "ItemDictionary", menuName = "JalneNix/ItemDictionary")]
    public class ItemDictionary : ScriptableObject
    {
        [SerializeField, Reorderable(paginate = true)] ItemDictionaryEntryList _Entries = default;
        /// <summary>
        /// Read-only enumeration of the entries; ItemFactory.GetEntry scans it linearly and takes
        /// the first entry with a matching name.
        /// </summary>
        public IEnumerable<ItemDictionaryEntry> Entries => _Entries;
        void Start()
        {

        }

        void Update()
        {

        }
    }

    [System.Serializable]
    public class ItemDictionaryEntry
    {
        AsyncAsset<Sprite> _ItemIcon;
        [MessagePack.IgnoreMember]
        public AsyncAsset<Sprite> ItemIcon
        {
            // The AsyncAsset is built from _ItemIconReference on the first read, and the same
            // instance is returned on every later read.
            get
            {
                if (_ItemIcon == null) _ItemIcon = new AsyncAsset<Sprite>(_ItemIconReference);
                return _ItemIcon;
            }
        }
        [MessagePack.Key(0)]
        public string Name { get { return _Name; } set { _Name = value; } }
        [SerializeField] string _Name;

        /// <summary>
        /// Key 12 is out of declaration order. MessagePack matches members by number, so
        /// renumbering any key breaks data written with the old numbers.
        /// </summary>
        [MessagePack.Key(12)]
        public string ItemIconGuid
        {
            // Yields null when the reference's RuntimeKey is not a string.
            get { return _ItemIconReference.RuntimeKey as string; }
            // Deserialization rebuilds the sprite reference from the stored GUID through this
            // setter, because ItemIconReference itself is ignored by MessagePack.
            set { _ItemIconReference = new AssetReferenceSprite(value); }
        }
        [MessagePack.IgnoreMember]
        public AssetReferenceSprite ItemIconReference { get { return _ItemIconReference; } set { _ItemIconReference = value; } }
        [SerializeField] AssetReferenceSprite _ItemIconReference = default;
        [MessagePack.Key(1)]
        public bool IsStatic { get { return _IsStatic; } set { _IsStatic = value; } }
        [SerializeField] bool _IsStatic;

        [MessagePack.Key(2)]
        public bool UseEntry { get { return _UseEntry; } set { _UseEntry = value; } }
        [SerializeField] bool _UseEntry;

        [MessagePack.Key(3)]
        public bool OverrideClassName { get { return _OverrideClassName; } set { _OverrideClassName = value; } }
        [SerializeField] bool _OverrideClassName;
        /// <summary>
        /// ItemFactory resolves this name inside the JalneNix.ItemSystem.Items namespace.
        /// </summary>
        [MessagePack.Key(4)]
        public string ClassName { get { return _ClassName; } set { _ClassName = value; } }
        [SerializeField] string _ClassName;
        [MessagePack.Key(5)]
        public bool IsGroupable { get { return _IsGroupable; } set { _IsGroupable = value; } }
        /// <summary>
        /// Entries start out groupable, while the throw and use flags start false.
        /// </summary>
        [SerializeField] bool _IsGroupable = true;
        [MessagePack.Key(6)]
        public bool IsThrowable { get { return _IsThrowable; } set { _IsThrowable = value; } }
        [SerializeField] bool _IsThrowable = false;
        [MessagePack.Key(7)]
        public bool ShowThrow { get { return _ShowThrow; } set { _ShowThrow = value; } }
        [SerializeField] bool _ShowThrow;
        [MessagePack.Key(8)]
        public bool IsUsable { get { return _IsUsable; } set { _IsUsable = value; } }
        [SerializeField] bool _IsUsable = false;
        [MessagePack.Key(9)]
        public bool ShowUse { get { return _ShowUse; } set { _ShowUse = value; } }
        [SerializeField] bool _ShowUse = false;
        [MessagePack.Key(10)]
        public bool DoConsume { get { return _DoConsume; } set { _DoConsume = value; } }
        [SerializeField] bool _DoConsume = false;
        [MessagePack.Key(11)]
        public int MaxGroupingCount { get { return _MaxGroupingCount; } set { _MaxGroupingCount = value; } }
        [SerializeField] int _MaxGroupingCount;

        [MessagePack.Key(13)]
        public LocalizedString DisplayName { get { return _DisplayName; } set { _DisplayName = value; } }
        [SerializeField] LocalizedString _DisplayName;
        [MessagePack.Key(14)]
        public LocalizedString Description { get { return _Description; } set { _Description = value; } }
        [SerializeField] LocalizedString _Description;

        /// <summary>
        /// Inspector-only fold state: it is kept in the asset but left out of MessagePack output.
        /// </summary>
        [HideInInspector, SerializeField]
        bool _GUIFolded;
        [MessagePack.IgnoreMember]
        public bool GUIFolded => _GUIFolded;
    }

    /// <summary>
    /// A concrete subclass, so the generic ReorderableArray can serve as the serialized field type
    /// in ItemDictionary.
    /// </summary>
    [System.Serializable]
    public class ItemDictionaryEntryList : ReorderableArray<ItemDictionaryEntry> { }
}
