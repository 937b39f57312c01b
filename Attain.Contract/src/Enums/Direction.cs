/*
 * A flags enum with Self as 0; Peer is 3, which has the bits of both Above and Below set.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum Direction
{
    Self = 0,
    Above = 1,
    Below = 2,
    Peer = 3
}
