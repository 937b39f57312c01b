using Attain.Module.AI.Core.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.AI.Core.Query;

    /// <summary>
    /// The time window the question resolved to. Half-open [from, toExclusive) so it is correct
    /// for datetime columns (an inclusive BETWEEN end is wrong for datetimes).
    /// A null window means the question had no date constraint.
    /// </summary>
    public sealed record QueryTimeWindow(
        DateTime From,
        DateTime ToExclusive,
        string Description);

    /// <summary>
    /// Resolves the model's structured QueryTimeRange into an exact window.
    /// • Explicit From/To dates are parsed as dates; To is inclusive, missing bounds are open.
    /// • Named ranges ("lastQuarter", "lastYear", "last2years") resolve relative to the fiscal year start.
    /// </summary>
    public static class QueryTimeWindows
    {
        public static QueryTimeWindow Resolve(
            QueryTimeRange range,
            DateTime fiscalYearStart,
            DateTime now)
        {
            if (range == null)
                return null;

            if (range.Named != null)
                return ResolveNamed(range.Named, fiscalYearStart.Date, now.Date);

            var from = range.From == null ? new DateTime(1900, 1, 1) : DateTime.Parse(range.From).Date;
            var to = range.To == null ? now.Date.AddDays(1) : DateTime.Parse(range.To).Date.AddDays(1);
            return new QueryTimeWindow(from, to, $"from {from:yyyy-MM-dd} to {to.AddDays(-1):yyyy-MM-dd} inclusive");
        }

        private static QueryTimeWindow ResolveNamed(string named, DateTime fiscalYearStart, DateTime today)
        {
            switch (named.ToLowerInvariant())
            {
                case "lastquarter":
                {
                    var monthsIntoYear = (today.Year - fiscalYearStart.Year) * 12 + today.Month - fiscalYearStart.Month;
                    var windowEndExclusive = fiscalYearStart.AddMonths((monthsIntoYear / 3) * 3);
                    var windowStart = windowEndExclusive.AddMonths(-3);
                    return new QueryTimeWindow(windowStart, windowEndExclusive,
                        $"last complete fiscal quarter: {windowStart:yyyy-MM-dd} to {windowEndExclusive.AddDays(-1):yyyy-MM-dd}");
                }
                case "lastyear":
                {
                    var lastFiscalYearStart = fiscalYearStart.AddYears(-1);
                    return new QueryTimeWindow(lastFiscalYearStart, fiscalYearStart,
                        $"last complete fiscal year: {lastFiscalYearStart:yyyy-MM-dd} to {fiscalYearStart.AddDays(-1):yyyy-MM-dd}");
                }
                case "last2years":
                {
                    var rollingStart = today.AddYears(-2);
                    return new QueryTimeWindow(rollingStart, today.AddDays(1),
                        $"trailing two years: {rollingStart:yyyy-MM-dd} to {today:yyyy-MM-dd}");
                }
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(named), named, "Unknown named time range.");
            }
        }
    }

    /// <summary>A way to reach a Security root from an Entity.</summary>
    public sealed record QueryJoinPath(
        QuerySecurityRoot Root,
        string JoinFromRootSql,
        string Notes = null);

    public sealed record QueryDimension(
        string Name,
        QueryDimensionKind Kind,
        string ColumnSql,
        bool Groupable,
        string GroupLabelSql = null,
        string ProxyColumnSql = null,
        string GroupKeySql = null);

    public sealed record QueryField(
        string Name,
        string ColumnSql);

    public sealed record QueryMeasureExpr(
        string Name,
        string Sql,
        string Notes = null,
        string JoinSql = null);

    /// <summary>Per-Entity registry entry: how the Entity joins out, plus its dimensions, fields and measures.</summary>
    public sealed record QueryEntityEntry(
        string Entity,
        IReadOnlyList<QueryJoinPath> Paths,
        string EntityAlias,
        IReadOnlyList<QueryDimension> Dimensions,
        IReadOnlyList<QueryField> Fields,
        IReadOnlyList<QueryMeasureExpr> Measures);
