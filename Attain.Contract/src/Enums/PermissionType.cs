/*
 * Same bits as Permission: Read|Update is 3, and _ALL at -1 sets every bit.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum PermissionType
{
    None     = 0,
    Read     = 1,
    Update   = 2,
    LinkUp   = 4,
    LinkDown = 8,
    Approve  = 16,
    Contribute = 32,
    _ALL     = -1
}
