using System;

namespace Ixrolor
{
    /// <summary>
    /// Given to one command execution. Only the first Complete counts; later calls, and calls
    /// after the play has ended, do nothing.
    /// </summary>
    public class CommandExecutionHandle
    {
        private readonly Action onCompleted;

        internal CommandExecutionHandle(Action onCompleted)
        {
            this.onCompleted = onCompleted;
        }

        public bool IsCompleted { get; private set; }

        public void Complete()
        {
            if (IsCompleted) return;
            IsCompleted = true;
            onCompleted();
        }
    }
}
