namespace Ixrolor.Dialog
{
    /// <summary>
    /// Closes the open dialog provider; ends when it has closed.
    /// </summary>
    [EventCommand("Dialog", "Close")]
    public class DialogCloseCommand : EventCommand
    {
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var module = context.GetModule<DialogModule>();
            if (!module)
            {
                context.RaiseError(new ScriptExecutionException("DialogModule is not found."));
                return;
            }

            module.Close(handle.Complete);
        }
    }
}
