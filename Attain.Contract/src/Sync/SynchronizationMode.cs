/*
 * Disabled is 0, so a default value means no synchronization, and the Enums copy of this type
 * reads its values from here.
 */
namespace Attain.Contract.Sync;

public enum SynchronizationMode
{
    Disabled = 0,
    Manual = 1,
    Automatic = 2,
    Push = 3
}
