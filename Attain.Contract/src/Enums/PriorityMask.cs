/*
 * One bit per priority, from P1 at bit 0 to P10 at bit 9, and Undefined is 1024; P0 sets no bit,
 * so P1|P3 is 5.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum PriorityMask : int
{
    P0 = 0,
    P1 = 1 << 0,
    P2 = 1 << 1,
    P3 = 1 << 2,
    P4 = 1 << 3,
    P5 = 1 << 4,
    P6 = 1 << 5,
    P7 = 1 << 6,
    P8 = 1 << 7,
    P9 = 1 << 8,
    P10 = 1 << 9,
    Undefined = 1 << 10,
}
