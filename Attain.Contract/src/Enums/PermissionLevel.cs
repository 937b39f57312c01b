/*
 * Flags with one bit per level, so Approve|Link is 6; it holds the same numbers as
 * PermissionLevelType.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum PermissionLevel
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
