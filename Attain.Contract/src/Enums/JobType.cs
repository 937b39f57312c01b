/*
 * Unknown is 0, Rule is 1 and System is 2.
 */
namespace Attain.Contract.Enums;

public enum JobType
{
    Unknown = 0,
    Rule = 1,
    System = 2
}
