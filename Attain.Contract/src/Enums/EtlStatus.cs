/*
 * None is 0, so a record that has not been processed reads as no status.
 */
namespace Attain.Contract.Enums;

public enum EtlStatus
{
    None = 0,
    Loaded = 1,
    Error = 2,
    Ignore = 3,
    MergeConflict = 4
}
