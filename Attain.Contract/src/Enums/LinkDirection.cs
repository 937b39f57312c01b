/*
 * UpAndDown is 3, which equals Up|Down, so a HasFlag(Up) check is true for it.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum LinkDirection
{
    Up = 1,
    Down = 2,
    UpAndDown = 3
}
