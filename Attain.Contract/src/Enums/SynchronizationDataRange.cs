/*
 * Copies its numbers from the Sync enum of the same name, so casting between them keeps the
 * meaning: Simple is 1, SimpleDetail is 2 and Detail is 3.
 */
namespace Attain.Contract.Enums;

using LegacyCode = Attain.Contract.Sync.SynchronizationDataRange;

public enum SynchronizationDataRange
{
    Simple = LegacyCode.Simple,
    SimpleDetail = LegacyCode.SimpleDetail,
    Detail = LegacyCode.Detail
}
