/*
 * Shows the current game context's item pouch as a pooled list of menu rows and opens a command
 * menu for the chosen item. Setting CurrentContext moves the pouch-update subscription to the new
 * context and refreshes. Each refresh rebinds existing rows, instantiates rows from the prefab
 * when the pouch has grown, and hides surplus rows instead of destroying them. Submitting a row
 * builds use, throw, custom and back commands from the item template and enters the command menu
 * group; a custom command either returns to the parent menu or fires the pause toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;
using JalneNix.MainSystems.Save;
using Skeu;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace JalneNix.UI
{
    public class UISystemMenuItemPage : MonoBehaviour, IGameContextHolder
    {
        [SerializeField] private SkeuMenuGroup itemsMenuGroup;
        [SerializeField] private GameObject itemsMenuItemPrefab;
        [SerializeField] private UICommandMenuGroup commandsMenuGroup;
        [SerializeField] private UnityEvent togglePause;

        private readonly List<UISystemMenuItemPageListItem> itemsMenuItems = new List<UISystemMenuItemPageListItem>();

        private IDisposable onPouchUpdate;

        private GameContext currentContext;

        public GameContext CurrentContext
        {
            get => currentContext;
            set
            {
                // The old subscription is disposed first, so a replaced context no longer triggers
                // refreshes.
                onPouchUpdate?.Dispose();

                currentContext = value;

                if (currentContext != null)
                {
                    onPouchUpdate = CurrentContext.s_ItemPouch.OnPouchUpdate.Subscribe(_ => { UpdatePage(); });
                }

                // With a null context, UpdatePage returns at once, so the rows of the previous
                // context stay as they are.
                UpdatePage();
            }
        }

        #region PageUpdate

        private void UpdatePage()
        {
            if (CurrentContext is null) return;
            var itemList = CurrentContext.s_ItemPouch.ItemList;
            var numItems = itemList.Count;
            // Runs to the larger count: 3 items and 5 rows rebind rows 0 to 2 and hide 3 and 4,
            // while 6 items and 5 rows also create row 5.
            for (var i = 0; i < Mathf.Max(numItems, itemsMenuItems.Count); i++)
            {
                // The loop variable is copied so each submit callback keeps its own index; the
                // callback reads itemList when it is invoked.
                var itemIndex = i;
                if (i >= itemsMenuItems.Count)
                {
                    var item = Object.Instantiate(itemsMenuItemPrefab, itemsMenuGroup.transform);
                    // New rows go to the end so that their order matches the pouch order.
                    item.transform.SetAsLastSibling();
                    var menuItemContent = item.GetComponent<UISystemMenuItemPageListItem>();
                    itemsMenuItems.Add(menuItemContent);
                    menuItemContent.SetItem(itemList[i], () =>
                    {
                        OnItemSubmit(itemList[itemIndex]);
                    });
                }
                else if (i >= numItems)
                {
                    itemsMenuItems[i].gameObject.SetActive(false);
                }
                else
                {
                    itemsMenuItems[i].gameObject.SetActive(true);
                    itemsMenuItems[i].SetItem(itemList[i], () =>
                    {
                        OnItemSubmit(itemList[itemIndex]);
                    });
                }
            }
        }

        private void OnItemSubmit(ItemGroup item)
        {
            var commandsList = new List<UICommandMenuCommand>();
            var commandList = item.ItemTemplete.GetCommands();
            // ShowUse decides whether the command appears, and IsUsable decides whether it is
            // enabled.
            if (commandList.ShowUse)
                commandsList.Add(new UICommandMenuCommand<ItemGroup>("使う", _item =>
                    {
                        _item.Use();
                        SkeuManager.Instance.ReturnToParentMenuGroupAsync().Forget();
                    }, item.ItemTemplete.IsUsable,
                    item));
            if (commandList.ShowThrow)
                commandsList.Add(new UICommandMenuCommand<ItemGroup>("すてる", _item =>
                    {
                        _item.Throw(1);
                        SkeuManager.Instance.ReturnToParentMenuGroupAsync().Forget();
                    }, item.ItemTemplete.IsThrowable,
                    item));

            foreach (var customCommand in commandList.CustomCommands)
            {
                var label = customCommand.CommandName;
                var enabled = customCommand.IsEnabled;

                // The label is both the shown text and the argument passed to item.CustomCommand,
                // which identifies the command.
                var instance =
                    new UICommandMenuCommand<string>(label, _label =>
                        {
                            // The result picks the follow-up: Default returns to the parent menu,
                            // Unpause fires the pause toggle, and any other value throws.
                            switch (item.CustomCommand(_label))
                            {
                                case CustomCommandAfterInvokeActionType.Default:
                                    SkeuManager.Instance.ReturnToParentMenuGroupAsync().Forget();
                                    break;
                                case CustomCommandAfterInvokeActionType.Unpause:
                                    togglePause?.Invoke();
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }, enabled,
                        label);
                commandsList.Add(instance);
            }


            // The back command is always enabled and always comes last.
            commandsList.Add(new UICommandMenuCommand<Unit>("もどる",
                _ => { SkeuManager.Instance.ReturnToParentMenuGroupAsync().Forget(); }, true,
                Unit.Default));

            // Commands are set before the group is entered so that it opens with this item's list.
            commandsMenuGroup.SetCommands(commandsList);
            commandsMenuGroup.EnterMenuGroup();
        }

        #endregion
    }
}
