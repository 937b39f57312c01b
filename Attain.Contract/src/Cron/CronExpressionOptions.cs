namespace Attain.Contract.Cron;

/// <summary>
/// Wording options of <see cref="CronExpressionDescriptor"/>.
/// </summary>
public class CronExpressionOptions
{
    /// <summary>
    /// The text for an expression that matches every minute ("* * * * *"); null gives
    /// "**every minute**" (with <see cref="EveryText"/>).
    /// </summary>
    public string? AnytimeText { get; set; }

    /// <summary>
    /// The word used for a wildcard, as in "every minute"; "every" when not set.
    /// </summary>
    public string EveryText { get; set; } = "every";
}
