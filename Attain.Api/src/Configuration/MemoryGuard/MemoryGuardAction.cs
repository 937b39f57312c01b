/*
 * Lists the watchdog's responses to high memory, with explicit values so each number stays fixed
 * if members are reordered.
 */
namespace Attain.Api.Configuration.MemoryGuard
{
    public enum MemoryGuardAction
    {
        None = 0,
        Slack = 1,
        Scheduled = 2,
        Restart = 3,
        Suppressed = 4
    }
}
