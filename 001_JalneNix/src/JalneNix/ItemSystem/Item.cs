/*
 * Plain data holders for the commands an item menu offers: the standard use and throw entries,
 * plus any number of named custom commands, each of which can be toggled.
 */
using MessagePack;
using UniRx;
using JalneNix.MainSystems.Save;

namespace JalneNix.ItemSystem
{
    public class ItemCommand
    {
        public ItemCommand(string commandName, bool isEnabled)
        {
            CommandName = commandName;
            IsEnabled = isEnabled;
        }

        public string CommandName { get; private set; }
        public bool IsEnabled { get; set; }

    }
    public class ItemCommandList
    {
        public ItemCommandList(bool showUse, bool showThrow, params ItemCommand[] customCommands)
        {
            ShowUse = showUse;
            ShowThrow = showThrow;
            // With no custom commands passed, params yields an empty array rather than null.
            CustomCommands = customCommands;
        }
        public bool ShowUse { get; set; }
        public bool ShowThrow { get; set; }
        public ItemCommand[] CustomCommands { get; set; }
    }



}
