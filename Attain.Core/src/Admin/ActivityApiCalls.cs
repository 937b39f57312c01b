namespace Attain.Core.Admin;

/// <summary>
/// Counts of calls sent to the API and calls the API ran.
/// </summary>
public static class ActivityApiCalls
{
    public const string ComponentLabel = "API calls";

    /// <param name="layer3Components">Each counted call's component.</param>
    /// <returns>
    /// The number of invocations, and the number of invocations without a matching execution.
    /// </returns>
    public static (int Invocations, int Incomplete) Count(IEnumerable<string> layer3Components)
    {
        ArgumentNullException.ThrowIfNull(layer3Components);
        var invocations = 0;
        var executions = 0;
        foreach (var component in layer3Components)
        {
            if (component == "API Invoked") invocations++;
            else if (component == "API Executed") executions++;
        }
        return (invocations, Math.Max(0, invocations - executions));
    }

    public static bool IsApiCallRow(string component) =>
        component == "API Invoked" || component == "API Executed";
}
