/*
 * Button in the item command menu. Each Set*Command method sets the label, remembers the item
 * group (and the command name for custom commands), and replaces the click listener. Each click
 * action runs on the stored group and then returns the active menu tree to its parent menu.
 */
using JalneNix.UI.UIOperation;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.ItemSystem
{
    public class UIItemCommandMenuItem : DynamicMenuItemButton
    {
        public delegate void CloseMenuDelegate();

        ItemGroup CurrentItem;
        string currentCommand;

        private void CloseMenu()
        {
            UIOperationManager.Instance.ActiveMenuTreeReturnToParentMenu();
        }

        public void SetCustomCommand(ItemGroup item, string customCommandName)
        {
            Text = customCommandName;
            CurrentItem = item;
            // Clearing listeners first keeps a reused node from firing the actions of earlier
            // items.
            onClick.RemoveAllListeners();
            currentCommand = customCommandName;
            onClick.AddListener(Command);
        }

        public void SetUseCommand(ItemGroup item)
        {
            Text = "使う";
            CurrentItem = item;
            onClick.RemoveAllListeners();
            onClick.AddListener(Use);
        }

        public void SetThrowCommand(ItemGroup item)
        {
            Text = "すてる";
            CurrentItem = item;
            onClick.RemoveAllListeners();

            onClick.AddListener(Throw);
        }

        /// <summary>
        /// Back leaves CurrentItem untouched, since Back never reads it.
        /// </summary>
        public void SetBackCommand()
        {
            Text = "キャンセル";
            onClick.RemoveAllListeners();

            onClick.AddListener(Back);
        }

        public void Back()
        {
            CloseMenu();
        }

        public void Use()
        {
            CurrentItem.Use();
            CloseMenu();
        }

        public void Throw()
        {
            // A throw removes one unit at a time.
            CurrentItem.Throw(1);
            CloseMenu();
        }
        public void Command()
        {
            CurrentItem.CustomCommand(currentCommand);
            CloseMenu();
        }

        private void ManagerCloseMenu()
        {
        }
    }
}
