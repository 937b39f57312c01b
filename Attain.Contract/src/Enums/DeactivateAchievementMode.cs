/*
 * Numbering starts at 1 with no zero member, so a default value of 0 matches no named mode.
 */
namespace Attain.Contract.Enums;

public enum DeactivateAchievementMode
{
    Cancel = 1,
    TransferToManager = 2,
    ChangeToUnknown = 3,
}
