// Part of the SQL Server stand-in: the T-SQL functions that the code's SQL calls and SQLite lacks,
// registered on each connection. Dates are read and written as EF Core's SQLite provider stores
// them (text "yyyy-MM-dd HH:mm:ss.FFFFFFF").
using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

/// <summary>
/// Registers T-SQL scalar functions on a SQLite connection, each reading and writing dates as text
/// in DateFormat. Part maps a T-SQL datepart name or abbreviation to one unit, which both DATEDIFF
/// and DATEADD then switch on. JSON_VALUE walks its path with Navigate, and both tsql_object_name
/// overloads keep only the last name token.
/// </summary>
public static class TSqlFunctions
{
    const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

    public static void Register(SqliteConnection connection)
    {
        connection.CreateFunction<string?, string?, long?>("CHARINDEX", (find, text) => CharIndex(find, text, 1), isDeterministic: true);
        connection.CreateFunction<string?, string?, long?, long?>("CHARINDEX", CharIndex, isDeterministic: true);
        // EF Core's SQLite provider turns string.Contains into instr, which SQLite compares case-sensitively.
        connection.CreateFunction<string?, string?, long?>("instr", (text, find) => text is null || find is null ? null : text.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1, isDeterministic: true);
        connection.CreateFunction("GETUTCDATE", () => Format(DateTime.UtcNow));
        connection.CreateFunction("SYSUTCDATETIME", () => Format(DateTime.UtcNow));
        connection.CreateFunction("GETDATE", () => Format(DateTime.Now));
        connection.CreateFunction<string?, long?>("LEN", text => text?.TrimEnd(' ').Length, isDeterministic: true);
        connection.CreateFunction<long?, string?>("SPACE", count => count is >= 0 ? new string(' ', (int)count.Value) : null, isDeterministic: true);
        connection.CreateFunction<string?, string?, string?, long?>("DATEDIFF", DateDiff, isDeterministic: true);
        connection.CreateFunction<string?, long?, string?, string?>("DATEADD", DateAdd, isDeterministic: true);
        connection.CreateFunction<string?, string?, string?>("JSON_VALUE", JsonValue, isDeterministic: true);
        connection.CreateFunction<string?, string?>("tsql_object_name", ObjectName, isDeterministic: true);
        connection.CreateFunction<string?, string?, string?>("tsql_object_name", (name, type) => ObjectName(name), isDeterministic: true);
    }

    static string Format(DateTime value) => value.ToString(DateFormat, CultureInfo.InvariantCulture);

    /// <summary>1-based position of find in text from start, 0 when absent; case-insensitive like the default collation.</summary>
    public static long? CharIndex(string? find, string? text, long? start)
    {
        if (find is null || text is null || start is null) return null;
        if (find.Length == 0) return 0;
        int from = (int)Math.Clamp(start.Value - 1, 0, text.Length);
        return text.IndexOf(find, from, StringComparison.OrdinalIgnoreCase) + 1;
    }

    static bool TryParse(string? text, out DateTime value)
        => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value);

    static string Part(string part) => part.Trim().Trim('\'').ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year",
        "quarter" or "qq" or "q" => "quarter",
        "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" or "day" or "dd" or "d" or "weekday" or "dw" or "w" => "day",
        "week" or "wk" or "ww" => "week",
        "hour" or "hh" => "hour",
        "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second",
        "millisecond" or "ms" => "millisecond",
        "microsecond" or "mcs" => "microsecond",
        "nanosecond" or "ns" => "nanosecond",
        _ => throw new ArgumentException($"'{part}' is not a recognized datepart option."),
    };

    /// <summary>The number of datepart boundaries crossed from start to end.</summary>
    public static long? DateDiff(string? part, string? start, string? end)
    {
        // SQL Server's DATEDIFF returns int and raises an overflow error when the count is out of
        // that range, which is why it also has DATEDIFF_BIG. Here the count is a long, so a span
        // such as seconds over 70 years (about 2.2 billion) comes back instead of failing.
        if (part is null || !TryParse(start, out DateTime a) || !TryParse(end, out DateTime b)) return null;
        return Part(part) switch
        {
            "year" => b.Year - a.Year,
            "quarter" => (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3),
            "month" => (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month),
            "day" => (long)(b.Date - a.Date).TotalDays,
            "week" => (long)(b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7,
            "hour" => b.Ticks / TimeSpan.TicksPerHour - a.Ticks / TimeSpan.TicksPerHour,
            "minute" => b.Ticks / TimeSpan.TicksPerMinute - a.Ticks / TimeSpan.TicksPerMinute,
            "second" => b.Ticks / TimeSpan.TicksPerSecond - a.Ticks / TimeSpan.TicksPerSecond,
            "millisecond" => b.Ticks / TimeSpan.TicksPerMillisecond - a.Ticks / TimeSpan.TicksPerMillisecond,
            "microsecond" => b.Ticks / 10 - a.Ticks / 10,
            _ => (b.Ticks - a.Ticks) * 100,
        };
    }

    public static string? DateAdd(string? part, long? number, string? date)
    {
        if (part is null || number is null || !TryParse(date, out DateTime d)) return null;
        int n = (int)number.Value;
        return Format(Part(part) switch
        {
            "year" => d.AddYears(n),
            "quarter" => d.AddMonths(3 * n),
            "month" => d.AddMonths(n),
            "day" => d.AddDays(n),
            "week" => d.AddDays(7.0 * n),
            "hour" => d.AddHours(n),
            "minute" => d.AddMinutes(n),
            "second" => d.AddSeconds(n),
            "millisecond" => d.AddMilliseconds(n),
            "microsecond" => d.AddTicks(10L * n),
            _ => d.AddTicks(n / 100),
        });
    }

    /// <summary>The scalar at path ($.a.b[0], lax) in json as text; NULL for a missing path, an object or an array.</summary>
    public static string? JsonValue(string? json, string? path)
    {
        if (json is null || path is null) return null;
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement? element = Navigate(document.RootElement, path);
            return element?.ValueKind switch
            {
                JsonValueKind.String => element.Value.GetString(),
                JsonValueKind.Number => element.Value.GetRawText(),
                JsonValueKind.True => "true",
                JsonValueKind.False => "false",
                _ => null,
            };
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static JsonElement? Navigate(JsonElement element, string path)
    {
        string p = path.Trim();
        // A strict path that does not resolve gives NULL here, the same as lax. SQL Server raises
        // an error for it in strict mode.
        if (p.StartsWith("lax ", StringComparison.OrdinalIgnoreCase)) p = p[4..].TrimStart();
        else if (p.StartsWith("strict ", StringComparison.OrdinalIgnoreCase)) p = p[7..].TrimStart();
        if (!p.StartsWith('$')) return null;

        int i = 1;
        while (i < p.Length)
        {
            if (p[i] == '.')
            {
                i++;
                string key;
                if (i < p.Length && p[i] == '"')
                {
                    int end = p.IndexOf('"', i + 1);
                    if (end < 0) return null;
                    key = p[(i + 1)..end];
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < p.Length && p[i] != '.' && p[i] != '[') i++;
                    key = p[start..i];
                }
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(key, out element)) return null;
            }
            else if (p[i] == '[')
            {
                int end = p.IndexOf(']', i);
                if (end < 0 || !int.TryParse(p[(i + 1)..end], out int index)) return null;
                if (element.ValueKind != JsonValueKind.Array || index < 0 || index >= element.GetArrayLength()) return null;
                element = element[index];
                i = end + 1;
            }
            else
            {
                return null;
            }
        }
        return element;
    }

    /// <summary>The bare table name of "[dbo].[T]", "dbo.T" or "T".</summary>
    public static string? ObjectName(string? name)
        => name is null ? null
            : TSqlRewriter.Tokenize(name).LastOrDefault(t => t.Kind is TSqlTokenKind.Word or TSqlTokenKind.Quoted)?.Name;
}
