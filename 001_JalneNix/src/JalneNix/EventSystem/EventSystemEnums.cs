/*
 * Enumerations naming condition variable kinds and sync or async execution modes.
 */
namespace JalneNix.EventSystem
{
    public enum ConditionType
    {
        LocalVariable,
        EventVariable,
        GlobalVariable
    }

    public enum ExecutionModeType
    {
        Sync,
        Async
    }
}
