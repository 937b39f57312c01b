using System;

namespace Attain.Module.AI.Converters.E2M;

/// <summary>
/// Marks stored times as UTC for the API models: the database hands them back without a kind, and
/// they are written in UTC.
/// </summary>
public static class DateTimeExtensions
{
    public static DateTime AsUtc(this DateTime value) =>
        value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
        };

    public static DateTime? AsUtc(this DateTime? value) =>
        value.HasValue ? value.Value.AsUtc() : null;
}
