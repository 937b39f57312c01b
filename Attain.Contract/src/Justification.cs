/*
 * Internal to this assembly, it supplies one fixed reason string, EasyDebug, for other code to
 * cite.
 */
namespace Attain.Contract
{
    /// <summary>
    /// Because the compiler just doesn't want a breakpoint next to certain lines of code sometimes.
    /// </summary>
    class Justification
    {
        public const string EasyDebug = "Easy debugging with breakpoints";
    }
}
