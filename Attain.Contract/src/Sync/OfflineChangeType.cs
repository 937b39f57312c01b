/*
 * None is 0 and Create starts at 1, unlike SyncMode, where Create is 0.
 */
namespace Attain.Contract.Sync;

public enum OfflineChangeType
{
    None = 0,
    Create = 1,
    Update = 2,
    Delete = 3
}
