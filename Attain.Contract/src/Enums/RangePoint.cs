/*
 * The values 1, 4 and 7 are explicit and not contiguous, and Other is -1.
 */
namespace Attain.Contract.Enums;

public enum RangePoint
{
    My = 1,
    MyManagement = 4,
    MyReports = 7,
    Other = -1
}
