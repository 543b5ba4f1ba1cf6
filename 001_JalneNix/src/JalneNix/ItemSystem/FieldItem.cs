/*
 * A world pickup that adds its configured item and count to the ItemSystem when acted on, then
 * removes itself. Start publishes an ActionInfo that points back at this object as a
 * button-triggered "Pick" action. When SaveState is set, a successful pickup stores a flag under
 * AlreadyGetKey. On a later initialization that flag sets AlreadyGet, and Update then destroys the
 * object so it does not reappear.
 */
using UnityEngine;
using UnityEngine.Events;
using JalneNix.Operation;

namespace JalneNix.ItemSystem
{
    public class FieldItem : JalneNixObjectInitializable, IActable
    {
        [SerializeField] bool SaveState = false;
        bool AlreadyGet = false;
        [SerializeField] string ItemName = default;
        [SerializeField] int count = 1;
        [SerializeField] UnityEvent OnGet = default;

        string AlreadyGetKey => "/AlreadyGet";
        public ActionInfo ActionInfo { get; private set; }
        /// <summary>
        /// Overwrites the serialized name and count, so it has to run before Act for the new values
        /// to be used.
        /// </summary>
        public void SetItem(string itemDictionaryName, int count)
        {
            ItemName = itemDictionaryName;
            this.count = count;
        }

        public void Act()
        {
            var result = SubsystemManager.GetSystem<ItemSystem>().AddItem(ItemName, count);
            // A non-null result means AddItem refused the item: its message is logged and the
            // pickup stays in the scene unchanged.
            if (result != null) { Debug.Log(result.Message); return; }
            OnGet.Invoke();
            Destroy(gameObject);
            // Unity's Destroy is deferred to the end of the frame, so this line still runs after
            // the call above.
            if (SaveState) SetBool(AlreadyGetKey, true);
        }

        protected override void InternalInitialize()
        {
            if (HasKeyBool(AlreadyGetKey) && GetBool(AlreadyGetKey)) AlreadyGet = true;
        }
        protected override void Start()
        {
            ActionInfo = new ActionInfo()
            {
                Actable = this,
                IsActive = true,
                Key = 1,
                Priority = 0,
                TriggedByButton = true,
                TriggedByTouch = false,
                TriggedOnAwake = false,
                Trigger = this.gameObject,
                Verb = "Pick"
            };
        }

        void Update()
        {
            if (AlreadyGet) Destroy(gameObject);
        }
    }
}
