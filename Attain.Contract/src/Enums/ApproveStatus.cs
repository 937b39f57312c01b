/*
 * Undetermined is 0 and holds the default; the statuses after it are numbered 1 to 7.
 */
namespace Attain.Contract.Enums;

public enum ApproveStatus
{
    Undetermined = 0,
    NotApproved = 1,
    PendingApproval = 2,
    NeedsDiscussion = 3,
    Approved = 4,
    ApprovedWithChange = 5,
    Reverted = 6,
    Modified = 7
}
