/*
 * Each right has its own bit; _ALL is -1, which sets every bit, so it contains every member,
 * including ones added later.
 */
namespace Attain.Contract.Enums;

[Flags]
public enum Permission
{
    None     = 0,
    Read     = 1,
    Update   = 2,
    LinkUp   = 4,
    LinkDown = 8,
    Approve  = 16,
    Contribute = 32,
    _ALL     = -1
}
