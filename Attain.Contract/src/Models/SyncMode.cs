/*
 * Create is 0 here but 1 in OfflineChangeType, so the two enums cannot be cast into each other
 * directly.
 */
namespace Attain.Contract.Models;

public enum SyncMode
{
    Create = 0,
    Update = 1,
    Delete = 2,
}
