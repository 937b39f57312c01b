/*
 * These numbers are the source for the Enums copy of this type, so changing one changes both.
 */
namespace Attain.Contract.Sync;

public enum SynchronizationDataRange
{
    Simple = 1,
    SimpleDetail = 2,
    Detail = 3
}
