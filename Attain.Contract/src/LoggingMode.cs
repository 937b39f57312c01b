/*
 * Four logging modes with implicit values 0 to 3; inserting a member shifts the numbers of the
 * ones after it.
 */
namespace Attain.Contract;

public enum LoggingMode
{
    Direct,
    Channel,
    Redis,
    Hangfire,
}
