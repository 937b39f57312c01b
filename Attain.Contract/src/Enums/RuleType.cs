/*
 * System is 0, so a default value reads as a system rule.
 */
namespace Attain.Contract.Enums;

public enum RuleType
{
    System = 0,
    User = 1,
}
