/*
 * Unknown is 0 and the four modes are numbered 1 to 4.
 */
namespace Attain.Contract.Enums;

public enum EtlMode
{
    Unknown = 0,
    Create = 1,
    Update = 2,
    Deactivate = 3,
    Reactivate = 4,
}
