/*
 * Menu window that turns dialog menu items into command-menu entries and enters the menu group.
 * Each entry carries its own index. Picking an entry takes the stored callback, returns to the
 * parent menu, and then reports the index. A fixed buffer of up to 16 entries is reused on every
 * Open.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Ixrolor;
using UnityEngine;
using Ixrolor.Dialog;
using JalneNix.UI;
using UnityEngine.UI;
using JalneNix.UI.UIOperation;
using Object = UnityEngine.Object;

namespace JalneNix.Ixrolor
{
    public class SmallMenuWindow : MenuWindowBase
    {
        [SerializeField]
        private ProgrammableMenuGroup menuGroup;

        [SerializeField]
        private UICommandMenuGroup commandMenuGroup;
        
        private static readonly int maxNumCommands = 16;
        /// <summary>
        /// Reused across Open calls. Slots past the current item count keep old commands, but Take
        /// excludes them.
        /// </summary>
        private readonly UICommandMenuCommand<int>[] tempCommands = new UICommandMenuCommand<int>[maxNumCommands];

        private Action<int> currentOnSelected;
        
        public override void Open(DialogShowMenuSettings settings, Action<int> onSelected)
        {
            currentOnSelected = onSelected;
            
            // Only the first 16 items are built; with 20 items, both this bound and the Take on
            // the 16-slot array yield 16 entries.
            for (var i = 0; i < Mathf.Min(tempCommands.Length, settings.Items.Length); i++)
            {
                // The index i is the payload handed back to Select.
                tempCommands[i] = new UICommandMenuCommand<int>(settings.Items[i], Select, true, i);
            }

            commandMenuGroup.SetCommands(tempCommands.Take(settings.Items.Length));
            commandMenuGroup.EnterMenuGroup();
        }

        private void Select(int index)
        {
            SelectAsync(index).Forget();
        }

        /// <summary>
        /// The menu returns to its parent before the choice is reported. The callback is cleared
        /// when a choice is made, so a later Select does nothing until Open sets a new one.
        /// </summary>
        private async UniTaskVoid SelectAsync(int index)
        {
            if (currentOnSelected != null)
            {
                // The callback is copied and cleared before the await, so a second selection made
                // during the return finds null and does nothing.
                var onSelected = currentOnSelected;
                currentOnSelected = default;
                await commandMenuGroup.ReturnToParentAsync();
                onSelected.Invoke(index);
            }
        }
    }
}
