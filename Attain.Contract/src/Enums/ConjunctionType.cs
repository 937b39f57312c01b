/*
 * None is 0, And is 1 and Or is 2; a default value carries no conjunction.
 */
namespace Attain.Contract.Enums;

public enum ConjunctionType
{
    None = 0,
    And = 1,
    Or = 2,

    // Another name of None: no conjunction given.
    Unspecified = None,
}
