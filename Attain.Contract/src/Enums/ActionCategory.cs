/*
 * Unknown is 0, so an unset category is neither Communication nor Integration.
 */
namespace Attain.Contract.Enums;

public enum ActionCategory
{
    Unknown = 0,
    Communication = 1,
    Integration = 2,
}
