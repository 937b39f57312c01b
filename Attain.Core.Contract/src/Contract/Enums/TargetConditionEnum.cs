/*
 * The condition of a target (AchTarget.ConditionRef): 2 is "greater than or equal to"; any other
 * id reads as "less than or equal to".
 */
namespace Attain.Contract.Enums
{
    public enum TargetConditionEnum
    {
        GreaterThanOrEqual = 2,
    }
}
