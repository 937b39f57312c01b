/*
 * Flags enum whose zero member is None, so it can be tested against None to find that no bits are
 * set.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum RaldedexStatus : int
{
    None = 0,
    MergeConflict = 1,
    AttainDataOverride = 2,
    RaldedexTakeover = 2
}
