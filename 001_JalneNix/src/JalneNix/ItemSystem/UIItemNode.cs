/*
 * Slot in the obsolete pause-menu pouch view that shows one ItemGroup's count. Assigning
 * BindedItemGroup disposes the old group's update subscription, redraws the slot, and subscribes
 * to the new group's OnUpdate, so counts refresh live. The icon is set separately through
 * ApplyItemIcon. NotifyParent has to run first so that a click on the required
 * DynamicMenuItemButton reaches the parent's ShowCommands.
 */
using JalneNix.UI;
using JalneNix.UI.UIOperation;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.ItemSystem
{
    [Obsolete("ポーズメニューのMukuro移行に伴って廃止")]
    public class UIItemNode : MonoBehaviour
    {
        [SerializeField] Image ItemIcon;
        [SerializeField] Text ItemCount;

        private UIItemPouchManager Parent;

        public Sprite Icon => ItemIcon.sprite;

        ItemGroup bindedItemGroup;
        public ItemGroup BindedItemGroup
        {
            get
            {
                return bindedItemGroup;
            }
            set
            {
                // Rebinding the same group does nothing, which avoids a duplicate subscription.
                if (bindedItemGroup != value)
                {
                    itemGroupUpdate?.Dispose();
                    itemGroupUpdate = null;
                    bindedItemGroup = value;

                    OnUpdateItemGroup();

                    if (bindedItemGroup is not null)
                    {
                        itemGroupUpdate = bindedItemGroup.OnUpdate.Subscribe(_ => OnUpdateItemGroup());
                    }
                }
                else if (value is null)
                {
                    bindedItemGroup = value;
                    OnUpdateItemGroup();
                }
            }
        }
        System.IDisposable itemGroupUpdate;
        public IItem BindedItem => bindedItemGroup?.ItemTemplete;

        private void OnUpdateItemGroup()
        {
            if (bindedItemGroup is null)
            {
                // A clear color hides the empty image, and ApplyItemIcon restores white.
                ItemIcon.sprite = null;
                ItemIcon.color = Color.clear;
                ItemCount.text = "";
                return;
            }

            var equipable = bindedItemGroup as IEquipable;
            // A count of zero or less shows an empty label rather than "0".
            if (bindedItemGroup.Count > 0)
            {
                ItemCount.text = bindedItemGroup.Count.ToString();
            }
            else
            {
                ItemCount.text = "";
            }
        }

        public void ApplyItemIcon(Sprite icon)
        {
            ItemIcon.sprite = icon;
            ItemIcon.color = Color.white;
        }

        // Start is called before the first frame update
        void Start()
        {
            
        }

        private void OnEnable()
        {
            
        }

        public void NotifyParent(UIItemPouchManager manager)
        {
            Parent = manager;
            var button = GetComponent<DynamicMenuItemButton>();
            // Replaces any earlier listener so that a node is wired to at most one parent.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            Parent.ShowCommands(BindedItemGroup);
        }


        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
