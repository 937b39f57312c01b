/*
 * Records one timed step with its start, duration, thread and error text.
 */
namespace Attain.Contract.Models;

public record HomeCounterTiming(string Name, long StartedAtMs, long ElapsedMs, int ThreadId, string Error);
