using System;

namespace Ixrolor
{
    /// <summary>
    /// One step of a script, stored by [SerializeReference]. Execute must call handle.Complete
    /// (now or later) for the script to go on; throwing or context.RaiseError ends the play.
    /// </summary>
    [Serializable]
    public abstract class EventCommand
    {
        public abstract void Execute(EventExecutionContext context, CommandExecutionHandle handle);
    }
}
