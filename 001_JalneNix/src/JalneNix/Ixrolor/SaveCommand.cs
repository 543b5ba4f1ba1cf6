/*
 * Event command that saves the current game as an auto-save when isAutoSave is set, and otherwise
 * only logs a warning. Success completes the command handle, and any exception is reported through
 * the event context.
 */
using System;
using Cysharp.Threading.Tasks;
using Ixrolor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "セーブ")]
    public class SaveCommand : EventCommand
    {
        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            DoSave(() => handle.Complete(), ex => context.RaiseError(ex)).Forget();
        }

        private async UniTask DoSave(Action onCompleted, Action<Exception> onError)
        {
            try
            {
                var save = SubsystemManager.GetSystem<SaveSystem>();

                if (isAutoSave)
                {
                    await save.SaveCurrentAsAuto();
                }
                else
                {
                    Debug.LogWarning("[Save] NOT IMPLEMENTED. TODO: Select manual save slot");
                }

                // Runs only after the awaited save has finished, so the event waits for the write.
                onCompleted();
            }
            catch (Exception e)
            {
                // The error is reported to the context first and then rethrown, so Forget also
                // receives it.
                onError(e);
                throw;
            }
        }

        [SerializeField]
        private bool isAutoSave = true;
    }
}
