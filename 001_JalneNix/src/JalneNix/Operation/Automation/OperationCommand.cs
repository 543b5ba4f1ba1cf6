/*
 * Base for one script step; playback awaits Do before starting the next step.
 */
using System;
using Cysharp.Threading.Tasks;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public abstract class OperationCommand
    {
        public abstract UniTask Do(OperationPlaybackContext context);
    }
}
