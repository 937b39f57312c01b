/*
 * Takes every value from the Sync enum, so Disabled 0, Manual 1, Automatic 2 and Push 3 stay the
 * same when cast either way.
 */
namespace Attain.Contract.Enums;

using LegacyCode = Attain.Contract.Sync.SynchronizationMode;

public enum SynchronizationMode
{
    Disabled = LegacyCode.Disabled,
    Manual = LegacyCode.Manual,
    Automatic = LegacyCode.Automatic,
    Push = LegacyCode.Push
}
