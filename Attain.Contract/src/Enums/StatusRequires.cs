/*
 * Flags whose zero member is Nothing; Note|Complete is 3.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum StatusRequires
{
    Nothing = 0,
    Note = 1,
    Complete = 2,
    NoExpectedIndicators = 4
}
