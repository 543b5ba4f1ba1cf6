/*
 * Copies a bool flag from the save system's current incremental game context into an event
 * variable.
 */
using Ixrolor;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    [EventCommand("地下楼", "インクリメンタルフラグのゲット")]
    public class GetIncrementalGameContextFlag : EventCommand
    {
        [SerializeField] private string targetKey;
        [SerializeField] private BoolVariableReference target;

        [SerializeField] private bool defaultValue;

        public override void Execute(EventExecutionContext context, CommandExecutionHandle handle)
        {
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();

            bool value;
            // A key missing from BoolVariables falls back to the serialized defaultValue instead
            // of failing.
            if(!saveSystem.Current.IncrementalGameContext.BoolVariables.TryGetValue(targetKey, out value))
            {
                value = defaultValue;
            }

            target.SetValue(context, value);

            handle.Complete();
        }
    }
}
