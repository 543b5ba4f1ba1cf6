/*
 * Runs a System.Action stored in the context's temporary variables under key, then completes. If
 * the action throws, the handle is never completed.
 */
using Ixrolor;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "一時変数内Actionの実行")]
    public class ExecuteActionInTemporaryVariableStoreCommand : EventCommand
    {
        [SerializeField] private string key;
        
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            context.TemporaryVariables.GetValue<System.Action>(key).Invoke();
            
            handle.Complete();
        }
    }
}
