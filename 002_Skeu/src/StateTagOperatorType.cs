/*
 * Chooses whether a StateTagEvaluator requires all conditions or any.
 */
namespace Skeu
{
    public enum StateTagOperatorType
    {
        And,
        Or
    }
}
