/*
 * Turns a cron expression into an English sentence with its values in bold markdown.
 * GetDescription checks whether the text is two expressions joined by ';' and, if so, describes
 * each through Describe and reshapes each with Span into "From … until …". Describe drops a
 * leading seconds field and builds the time phrase with DescribeTime. It then appends day, month
 * and weekday phrases built by Values, with Name turning month and weekday numbers into
 * invariant-culture names. The two name arrays are the only state, read once and shared by every
 * call.
 */
using System.Globalization;

namespace Attain.Contract.Cron;

/// <summary>
/// Describes a cron expression (minute hour day-of-month month day-of-week, optionally preceded by
/// seconds) in English words, with the values in **bold** markdown. Two expressions separated by
/// ';' (a start and an end) are described as a span.
/// </summary>
public static class CronExpressionDescriptor
{
    /// <summary>
    /// The invariant month list has 13 entries, the last one empty, so Name maps "12" to December
    /// but returns "13" unchanged.
    /// </summary>
    private static readonly string[] MonthNames = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
    private static readonly string[] DayNames = CultureInfo.InvariantCulture.DateTimeFormat.DayNames;

    /// <summary>
    /// Uses the default wording, so the all-wildcard text is "**Every minute**".
    /// </summary>
    public static string GetDescription(string expression)
        => GetDescription(expression, new CronExpressionOptions());

    /// <exception cref="FormatException">The expression has not 5 or 6 fields.</exception>
    public static string GetDescription(string expression, CronExpressionOptions options)
    {
        ArgumentNullException.ThrowIfNull(expression);
        // A null options object is replaced by the defaults instead of failing.
        options ??= new CronExpressionOptions();

        var parts = expression.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Only exactly two non-empty parts make a span: "0 8 * * 1;0 17 * * 5" reads "From
        // **08:00**, on **Monday** until **17:00**, on **Friday**".
        if (parts.Length == 2)
            return $"From {Span(Describe(parts[0], options))} until {Span(Describe(parts[1], options))}";
        return Describe(expression, options);
    }

    private static string Describe(string expression, CronExpressionOptions options)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries lets runs of spaces
        // count as one gap.
        var fields = expression.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length == 6)
            fields = fields[1..]; // the seconds are not described
        if (fields.Length != 5)
            throw new FormatException($"'{expression}' is not a cron expression.");

        // A blank EveryText falls back to "every"; "Every **n** minutes" keeps its fixed wording
        // either way.
        var every = string.IsNullOrWhiteSpace(options.EveryText) ? "every" : options.EveryText;
        string minute = fields[0], hour = fields[1], day = fields[2], month = fields[3], weekday = fields[4];

        // Only an expression whose five fields are all "*" or "?" takes this short form.
        if (fields.All(IsAny))
            return options.AnytimeText ?? $"**{Upper(every)} minute**";

        var text = DescribeTime(minute, hour, every);
        if (!IsAny(day))
            text += $", on day {Values(day, v => v)} of the month";
        if (!IsAny(month))
            text += $", in {Values(month, v => Name(MonthNames, v, 1))}";
        if (!IsAny(weekday))
            text += $", on {Values(weekday, v => Name(DayNames, v, 0))}";
        return text;
    }

    private static string DescribeTime(string minute, string hour, string every)
    {
        // Two plain numbers give a clock time: "5 8 * * *" reads "At **08:05**".
        if (IsNumber(minute) && IsNumber(hour))
            return $"At **{int.Parse(hour):00}:{int.Parse(minute):00}**";

        var minutes = IsAny(minute)
            ? $"{Upper(every)} minute"
            : minute.StartsWith("*/")
                ? $"Every **{minute[2..]}** minutes"
                : $"At {(IsNumber(minute) ? "minute" : "minutes")} {Values(minute, v => v)}";

        // A fixed minute under any hour adds the hour: "30 * * * *" reads "At minute **30** of
        // every hour".
        if (IsAny(hour))
            return IsAny(minute) || minute.StartsWith("*/") ? minutes : $"{minutes} of {every} hour";
        if (hour.StartsWith("*/"))
            return $"{minutes}, every **{hour[2..]}** hours";
        return $"{minutes}, during {(IsNumber(hour) ? "hour" : "hours")} {Values(hour, v => v)}";
    }

    /// <summary>
    /// A field's values: "**a**", "**a** through **b**", "every **n**" and lists of these.
    /// </summary>
    private static string Values(string field, Func<string, string> name)
    {
        // Several items are joined with commas and a final "and", so "1,2,3" reads "**1**, **2**
        // and **3**".
        var items = field.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(item =>
        {
            var step = item.Split('/');
            var range = step[0].Split('-');
            var text = range.Length == 2
                ? $"**{name(range[0])}** through **{name(range[1])}**"
                : step[0] == "*" ? "every" : $"**{name(step[0])}**";
            return step.Length == 2 ? $"{(step[0] == "*" ? "every" : text + ", every")} **{step[1]}**" : text;
        }).ToList();
        return items.Count == 1 ? items[0] : string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1];
    }

    private static string Name(string[] names, string value, int first)
    {
        // Text such as "MON" or "JAN" is not a number and is returned as written.
        if (!int.TryParse(value, out var n))
            return value;
        // Seven names mean weekdays, so "7" and "0" both give Sunday; months are shifted down by
        // one.
        var i = names.Length == 7 ? n % 7 : n - first; // day 7 is Sunday, as day 0
        return i >= 0 && i < names.Length && names[i].Length > 0 ? names[i] : value;
    }

    private static bool IsAny(string field) => field is "*" or "?";

    private static bool IsNumber(string field) => field.All(char.IsDigit);

    private static string Upper(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>
    /// A description as part of a span: "At **08:00**" reads "**08:00**", "Every minute" reads
    /// "every minute".
    /// </summary>
    private static string Span(string text)
        => text.StartsWith("At **") ? text[3..]
            : text.Length == 0 || text.StartsWith("**") ? text : char.ToLowerInvariant(text[0]) + text[1..];
}
