/*
 * The values are explicit and not in declared order: Restricted is 1 and Contextual is 2.
 */
namespace Attain.Contract.Enums;

public enum VisibilityType
{
    Visible = 0,
    Contextual = 2,
    Restricted = 1
}
