/*
 * Values rise from Error at 0 to Usage at 4, in the order declared.
 */
namespace Attain.Contract.Enums;

public enum LogLevel
{
    Error = 0,
    Warning = 1,
    Info = 2,
    Debug = 3,
    Usage = 4,
}
