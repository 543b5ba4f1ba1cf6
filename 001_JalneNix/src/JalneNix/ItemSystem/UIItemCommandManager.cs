/*
 * Menu group that fills its child nodes with the commands of a chosen item group. OpenMenu first
 * counts the nodes it needs: one for back, plus use and throw if the item shows them, plus the
 * custom command count. It then assigns the slots in a fixed order, hides every slot past that
 * count, and enters this group in the active menu tree. Deactivating the group hides its
 * GameObject.
 */
using JalneNix.UI.UIOperation;
using UnityEngine;

namespace JalneNix.ItemSystem
{
    public class UIItemCommandManager : MenuGroup
    {
		protected override void OnDeactivated()
		{
			base.OnDeactivated();
			// Hiding on deactivation pairs with the SetActive(true) in OpenMenu.
			gameObject.SetActive(false);
		}

		private void CloseMenu()
        {
        }

		public void OpenMenu(ItemGroup item)
        {
            EnsureInitialized();

            // A null item returns after initialization but before the menu is shown.
            if (item == null) return;

			gameObject.SetActive(true);

			var itemCommands = item.ItemTemplete.GetCommands();
            
            // For example, ShowUse true, ShowThrow false and two custom commands give 4. Slot 0 is
            // back, slot 1 is use, slots 2 and 3 are custom, and slot 4 onward is hidden.
            int CommandNodesRequired = 1; //戻る
            if (itemCommands.ShowUse) CommandNodesRequired++;
            if (itemCommands.ShowThrow) CommandNodesRequired++;
            if (itemCommands.CustomCommands != null) CommandNodesRequired += itemCommands.CustomCommands.Length;

            int i = 0;
            // Slot 0 is always the back command, so at least one child node must exist.
            if (ChildMenuNodes[i] is UIItemCommandMenuItem backItem)
            {
                if(i < CommandNodesRequired)
                {
					ChildMenuNodes[i].gameObject.SetActive(true);
					backItem.SetBackCommand();
                    
                }
                else
                {
					ChildMenuNodes[i].gameObject.SetActive(false);
				}
				
            }
            else
            {
                Debug.LogError("Child of UIItemCommandManager must be UIItemCommandMenuItem");
            }
            i++;
            if (itemCommands.ShowUse)
            {
                if (ChildMenuNodes[i] is UIItemCommandMenuItem UseItem)
                {
                    if (i < CommandNodesRequired)
                    {
                        ChildMenuNodes[i].gameObject.SetActive(true);
                        UseItem.SetUseCommand(item);

                    }
                    else
                    {
                        ChildMenuNodes[i].gameObject.SetActive(false);
                    }

                }
                else
                {
                    Debug.LogError("Child of UIItemCommandManager must be UIItemCommandMenuItem");
                }
                i++;
            }

            if (itemCommands.ShowThrow)
            {
                if (ChildMenuNodes[i] is UIItemCommandMenuItem ThrowItem)
                {
					if (i < CommandNodesRequired)
					{
						ChildMenuNodes[i].gameObject.SetActive(true);
						ThrowItem.SetThrowCommand(item);

					}
					else
					{
						ChildMenuNodes[i].gameObject.SetActive(false);
					}
					
                }
                else
                {
                    Debug.LogError("Child of UIItemCommandManager must be UIItemCommandMenuItem");
                }
                i++;
            }

            // j is the custom command index. Custom slots start at the first slot after back, use
            // and throw, and they end exactly at CommandNodesRequired. So CustomCommands[j] is
            // only read while j is below its length, even though j keeps counting through the
            // hidden slots.
            int j = 0;
            for (; i < ChildMenuNodes.Count; i++)
            {
                if (ChildMenuNodes[i] is UIItemCommandMenuItem CustomItem)
                {
					if (i < CommandNodesRequired)
					{
						ChildMenuNodes[i].gameObject.SetActive(true);
						CustomItem.SetCustomCommand(item, itemCommands.CustomCommands[j].CommandName);

					}
					else
					{
						ChildMenuNodes[i].gameObject.SetActive(false);
					}
					
                }
                else
                {
                    Debug.LogError("Child of UIItemCommandManager must be UIItemCommandMenuItem");
                }
                j++;
            }
            

            // The menu is entered only after all nodes are configured, so navigation starts on the
            // final layout.
            UIOperationManager.Instance.ActiveMenuTreeEnterMenuGroup(this);
        }
    }
}
