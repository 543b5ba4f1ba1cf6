using UnityEngine;

namespace Ixrolor.Dialog
{
    /// <summary>
    /// Shows one message through the DialogModule, opening the named provider if needed; ends
    /// when the provider reports the message advanced.
    /// </summary>
    [EventCommand("Dialog", "Show Message")]
    public class DialogShowMessageCommand : EventCommand
    {
        /// <summary>
        /// Empty uses the module's default provider.
        /// </summary>
        [SerializeField] private string providerName;

        [SerializeReference] private DialogShowMessageSettings settings = new DialogShowMessageSettings();

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var module = context.GetModule<DialogModule>();
            if (!module)
            {
                context.RaiseError(new ScriptExecutionException("DialogModule is not found."));
                return;
            }

            module.ShowMessage(providerName, settings, handle.Complete);
        }
    }
}
