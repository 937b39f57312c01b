/*
 * Actions are numbered 0 to 10 with Created as 0, so a default value reads as Created.
 */
namespace Attain.Contract.Enums;

public enum ActivityAction
{
    Created = 0,
    Updated = 1,
    Linked = 2,
    Unlinked = 3,
    Transferred = 4,
    Added = 5,
    Removed = 6,
    Approved = 7,
    RequiresConfirmation = 8,
    Confirmed = 9,
    Reviewed = 10
}
