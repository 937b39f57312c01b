/*
 * Same members and bit values as PermissionLevel, so casting between the two keeps every combined
 * value, for example Approve|View as 10.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum PermissionLevelType
{
    None = 0,
    Full = 1,
    Approve = 2,
    Link = 4,
    View = 8,
    // Contributor can craft new strategies from scratch, using
    //   - very restricted attributes (no workflow, no filtering/sharing, etc.)
    Contribute = 16
}
