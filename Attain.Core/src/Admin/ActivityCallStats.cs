namespace Attain.Core.Admin;

/// <summary>
/// Per-method call counts, with how many calls reached the slow threshold.
/// </summary>
public static class ActivityCallStats
{
    /// <summary>One method's figures: how many calls and how many of them were at least the slow threshold.</summary>
    public readonly record struct Counts(int Count, int SlowCount);

    public static IReadOnlyDictionary<string, Counts> PerMethod(
        IEnumerable<(string Component, string Method, double Performance)> calls, double slowSeconds)
    {
        ArgumentNullException.ThrowIfNull(calls);
        var counts = new Dictionary<string, Counts>(StringComparer.Ordinal);
        foreach (var (component, method, performance) in calls)
        {
            var key = Key(component, method);
            var current = counts.GetValueOrDefault(key);
            counts[key] = new Counts(current.Count + 1, current.SlowCount + (performance >= slowSeconds ? 1 : 0));
        }
        return counts;
    }

    public static string Key(string component, string method) => $"{component}\u001F{method}";
}
