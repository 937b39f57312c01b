/*
 * Turns a query time range into a half-open date window plus a readable inclusive description.
 * Resolve returns null for no range, hands named tokens to ResolveNamed, and otherwise parses
 * explicit dates. All dates are cut to their date part first, so times of day never shift a
 * window.
 */
using System;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// A concrete reading range produced by <see cref="QueryTimeWindows"/>:
/// <c>[From, ToExclusive)</c> for bookkeeping, described in inclusive terms
/// for the model's answer commentary.
/// </summary>
public sealed record QueryTimeWindow(DateTime From, DateTime ToExclusive, string Description);

/// <summary>
/// Resolves a <see cref="QueryTimeRange"/> (a named token or explicit dates)
/// to concrete dates against the organisation's fiscal-year start and the
/// current date.
/// </summary>
public static class QueryTimeWindows
{
    /// <param name="fiscalYearStart">
    /// The organisation's fiscal-year start date. Named windows align to it.
    /// </param>
    /// <param name="now">
    /// The current date of the exporting organisation's time zone.
    /// </param>
    public static QueryTimeWindow Resolve(QueryTimeRange range, DateTime fiscalYearStart, DateTime now)
    {
        if (range == null)
        {
            return null;
        }

        if (range.Named != null)
        {
            return ResolveNamed(range.Named, fiscalYearStart.Date, now.Date);
        }

        // A missing From falls back to a fixed early date and a missing To to today. To gets one
        // day added, so the inclusive end date becomes the exclusive bound. DateTime.Parse uses
        // the current culture and throws FormatException on text it cannot read.
        var from = range.From != null ? DateTime.Parse(range.From).Date : new DateTime(1900, 1, 1);
        var toExclusive = range.To != null ? DateTime.Parse(range.To).Date.AddDays(1) : now.Date.AddDays(1);
        return new QueryTimeWindow(from, toExclusive,
            $"from {from:yyyy-MM-dd} to {toExclusive.AddDays(-1):yyyy-MM-dd} inclusive");
    }

    private static QueryTimeWindow ResolveNamed(string named, DateTime fiscalYearStart, DateTime today)
    {
        // Tokens match ignoring case; an unknown token throws rather than yielding an unbounded
        // window.
        switch (named.ToLowerInvariant())
        {
            case "lastquarter":
                // Counts whole months from the fiscal-year start to today and rounds down to a
                // multiple of three. quarterEnd is then the start of the quarter holding today,
                // and the window is the quarter before it. With a fiscal year starting in month 4
                // and today in month 11 of that year, 7 months become 6, giving month 7 up to
                // month 10.
                var monthsIntoYear = (today.Year - fiscalYearStart.Year) * 12 + today.Month - fiscalYearStart.Month;
                var quarterEnd = fiscalYearStart.AddMonths(monthsIntoYear / 3 * 3);
                var quarterStart = quarterEnd.AddMonths(-3);
                return new QueryTimeWindow(quarterStart, quarterEnd,
                    $"last complete fiscal quarter: {quarterStart:yyyy-MM-dd} to {quarterEnd.AddDays(-1):yyyy-MM-dd}");
            case "lastyear":
                // The window ends at fiscalYearStart itself, so it covers the year before that
                // start, not a year counted back from today.
                var yearStart = fiscalYearStart.AddYears(-1);
                return new QueryTimeWindow(yearStart, fiscalYearStart,
                    $"last complete fiscal year: {yearStart:yyyy-MM-dd} to {fiscalYearStart.AddDays(-1):yyyy-MM-dd}");
            case "last2years":
                // Unlike the other tokens this ignores the fiscal year. It runs from the same date
                // two years back through today, with the end moved one day on to stay exclusive.
                var twoYearsStart = today.AddYears(-2);
                var twoYearsEnd = today.AddDays(1);
                return new QueryTimeWindow(twoYearsStart, twoYearsEnd,
                    $"trailing two years: {twoYearsStart:yyyy-MM-dd} to {today:yyyy-MM-dd}");
            default:
                throw new ArgumentOutOfRangeException(nameof(named), named, "Unknown named time range.");
        }
    }
}
