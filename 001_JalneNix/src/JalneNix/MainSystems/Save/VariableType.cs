/*
 * Save variable kinds. The members match ConditionType, but the two types are distinct.
 */
namespace JalneNix.MainSystems.Save
{
    public enum VariableType
    {
        LocalVariable,
        EventVariable,
        GlobalVariable
    }
}
