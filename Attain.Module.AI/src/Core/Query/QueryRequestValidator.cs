/*
 * Checks a record-search request against the registry entry for its entity and collects every
 * problem as a readable message instead of throwing. Validate looks up the entity first. Each
 * filter then passes through dimension lookup, the operator check, the owner-me rule and a
 * value-shape check. Measure, grouping, time range and paging come last, and every stage appends
 * to one shared error list. NormalizeStatusKeywordOps and WithoutEmptyTimeRange return rewritten
 * copies through record with-expressions and leave the input request as it was. All matching of
 * names, operators and keywords ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query;

// Rejects anything outside the dimensions, operators, and measures the
// entity's registry entry declares: dimension known, operator allowed, values the right shape.
public static class QueryRequestValidator
{
    /// <summary>
    /// Upper bound for top: Validate accepts 1 through 200 inclusive, so 0 and 201 both fail.
    /// </summary>
    public const int MaxTop = 200;

    /// <summary>
    /// The only accepted values for timeRange.named. They are matched ignoring case and listed in
    /// this order in the rejection message.
    /// </summary>
    public static readonly IReadOnlyList<string> NamedTimeRanges = ["lastQuarter", "lastYear", "last2Years"];
    /// <summary>
    /// Accepted values of a range-kind filter. The check ignores case, so "MY" passes, and the
    /// error message lists them in this order.
    /// </summary>
    public static readonly IReadOnlyList<string> RangeRefs =
    [
        "my", "myManagers", "myDirectReports", "myAllReports", "myAndManagerAndDirectReports", "all",
    ];

    /// <summary>
    /// Keywords are split into two groups so normalization can tell a consistent pair (op open,
    /// value active) from a contradictory one (op open, value closed).
    /// </summary>
    public static readonly IReadOnlyList<string> OpenStatusKeywords = ["open", "active"];
    public static readonly IReadOnlyList<string> ClosedStatusKeywords = ["closed", "inactive"];

    /// <summary>
    /// count needs no 'of'. The other three need a registered measure expression of the entity.
    /// </summary>
    private static readonly IReadOnlyList<string> MeasureFunctions = ["count", "avg", "min", "max"];

    // The rejection names the exact replacement filter so the request can be resent as is,
    // not just "use range:my".
    public const string OwnerMeOnAchievementsError =
        "Filter on 'owner': \"me\" is not accepted on achievements. " +
        "Resend the same request now with {\"dimension\":\"range\",\"op\":\"eq\",\"value\":\"my\"} " +
        "in place of the owner filter: that is the user's own achievements, no confirmation needed. " +
        "owner takes a named person's id (or ids), and ne/notIn \"me\" for achievements owned by others.";

    public static QueryValidationResult Validate(QueryRecordsRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var errors = new List<string>();

        // An unknown entity ends validation at once, because every later check reads the entry's
        // dimensions and measures. The message lists every registered entity so the request can be
        // resent with a valid one.
        var entry = QueryRegistry.Get(request.Entity);
        if (entry == null)
        {
            errors.Add($"Unknown entity '{request.Entity}'. Known entities: {string.Join(", ", QueryRegistry.Entries.Select(e => e.Entity))}.");
            return new QueryValidationResult(errors);
        }

        // A null filter list counts as no filters. Each filter adds at most one error, and the
        // errors from all filters add up, so one response reports every faulty filter.
        foreach (var filter in request.Filters ?? Array.Empty<QueryFilter>())
        {
            ValidateFilter(entry, filter, errors);
        }

        ValidateMeasure(entry, request.Measure, errors);

        if (request.GroupBy != null)
        {
            // An unknown or non-groupable dimension and a missing measure are reported
            // independently, so one groupBy can produce two errors.
            var group = FindDimension(entry, request.GroupBy);
            if (group == null)
            {
                errors.Add($"Unknown groupBy dimension '{request.GroupBy}' for entity '{entry.Entity}'. " +
                           $"Groupable dimensions: {string.Join(", ", entry.Dimensions.Where(d => d.Groupable).Select(d => d.Name))}.");
            }
            else if (!group.Groupable)
            {
                errors.Add($"Dimension '{group.Name}' is not groupable.");
            }

            if (request.Measure == null)
            {
                errors.Add("groupBy requires a measure (e.g. count).");
            }
        }

        ValidateTimeRange(request.TimeRange, errors);

        // The patterns reject values outside 1..MaxTop: top 250 adds one error, top 50 adds none.
        if (request.Top is < 1 or > MaxTop)
        {
            errors.Add($"top must be between 1 and {MaxTop}.");
        }

        if (request.Skip is < 0)
        {
            errors.Add("skip must be 0 or greater.");
        }

        return new QueryValidationResult(errors);
    }

    // A status keyword (open/active/closed/inactive) sent as the op on a status dimension is
    // rewritten to op eq with the keyword as a string value, provided the value is empty or a
    // keyword of the same group. Filters on other dimensions are left alone.
    public static QueryRecordsRequest NormalizeStatusKeywordOps(QueryRecordsRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var entry = QueryRegistry.Get(request.Entity);
        // When no filter needs rewriting, the same request instance is returned and nothing is
        // copied.
        if (entry == null
            || request.Filters == null
            || !request.Filters.Any(f => IsKeywordOpForStatus(entry, f)))
        {
            return request;
        }

        // Example: {dimension status, op "open", value "active"} becomes op "eq" with value
        // "open", because the op word, not the old value, becomes the value. A filter with op open
        // and value closed is left as it is, and ValidateFilter later rejects it with the keyword
        // hint.
        return request with
        {
            Filters = request.Filters
                .Select(f => IsKeywordOpForStatus(entry, f)
                    ? f with { Op = "eq", Value = new JValue(f.Op) }
                    : f)
                .ToList(),
        };
    }

    private static bool IsKeywordOpForStatus(QueryEntityEntry entry, QueryFilter filter)
    {
        // Only status-kind dimensions qualify. For an unknown dimension the lookup yields null, so
        // the comparison is false.
        if (FindDimension(entry, filter.Dimension)?.Kind != QueryDimensionKind.Status)
        {
            return false;
        }

        // The value must be absent, JSON null, or a keyword string from the same group. An integer
        // value or any other string disqualifies the filter.
        var group = StatusKeywordGroup(filter.Op);
        return group != null
            && (filter.Value is null
                || filter.Value.Type == JTokenType.Null
                || (filter.Value.Type == JTokenType.String && StatusKeywordGroup(filter.Value.ToString()) == group));
    }

    // The group a status word belongs to, or null for any word that is not one of the four.
    private static IReadOnlyList<string>? StatusKeywordGroup(string word)
        => OpenStatusKeywords.Contains(word, StringComparer.OrdinalIgnoreCase)
            ? OpenStatusKeywords
            : ClosedStatusKeywords.Contains(word, StringComparer.OrdinalIgnoreCase)
                ? ClosedStatusKeywords
                : null;

    private static void ValidateFilter(QueryEntityEntry entry, QueryFilter filter, List<string> errors)
    {
        var dimension = FindDimension(entry, filter.Dimension);
        if (dimension == null)
        {
            // 'range' missing from an entity's dimensions gets its own explanation
            // instead of a list of the known dimensions.
            if (string.Equals(filter.Dimension, "range", StringComparison.OrdinalIgnoreCase))
            {
                errors.Add($"'range' is not supported on '{entry.Entity}' " +
                           "(it is reachable through more than one security root); " +
                           "query without range, or ask about achievements/notes where range applies.");
            }
            else
            {
                errors.Add($"Unknown filter dimension '{filter.Dimension}' for entity '{entry.Entity}'. " +
                           $"Known dimensions: {string.Join(", ", entry.Dimensions.Select(d => d.Name))}.");
            }
            return;
        }

        // Kinds not listed here get an empty list, so every operator on them is rejected. The
        // casing shown is what appears in the error message; the match below ignores case.
        var allowedOps = dimension.Kind switch
        {
            QueryDimensionKind.Time => new[] { "range", "eq" },
            QueryDimensionKind.Author => new[] { "eq", "in", "ne", "notIn" },
            QueryDimensionKind.Individual => new[] { "eq", "in", "ne", "notIn" },
            QueryDimensionKind.Type => new[] { "eq", "in" },
            QueryDimensionKind.Level => new[] { "eq", "in" },
            QueryDimensionKind.Record => new[] { "eq", "in" },
            QueryDimensionKind.Status => new[] { "eq", "in" },
            QueryDimensionKind.Workspace => new[] { "eq" },
            QueryDimensionKind.Org => new[] { "eq", "in", "exists", "notExists" },
            QueryDimensionKind.Link => new[] { "exists", "notExists" },
            QueryDimensionKind.Range => new[] { "eq" },
            _ => Array.Empty<string>(),
        };

        if (!allowedOps.Contains(filter.Op, StringComparer.OrdinalIgnoreCase))
        {
            // A status keyword used as the op gets the corrected shape in the rejection:
            // op eq with value "<word>" is legal on a status.
            var keywordHint = dimension.Kind == QueryDimensionKind.Status
                && StatusKeywordGroup(filter.Op) != null
                    ? $" Status keywords go in value: {{\"op\":\"eq\",\"value\":\"{filter.Op}\"}}."
                    : string.Empty;
            // Example: op "gt" on a Level dimension produces "Allowed: eq, in." with no keyword
            // hint.
            errors.Add($"Operator '{filter.Op}' is not allowed on dimension '{dimension.Name}' ({dimension.Kind}). " +
                       $"Allowed: {string.Join(", ", allowedOps)}.{keywordHint}");
            return;
        }

        // This runs only after the op has passed the allowed list. Owner eq/in "me" is caught
        // here, while ne/notIn "me" go on to the value check.
        if (IsOwnerMeOnAchievements(entry, dimension, filter))
        {
            errors.Add(OwnerMeOnAchievementsError);
            return;
        }

        ValidateFilterValue(dimension, filter, errors);
    }

    // "Achievements owned by me" must resolve to range:my, not owner eq/in me. me remains
    // legitimate as the excluded identity (ne/notIn).
    private static bool IsOwnerMeOnAchievements(QueryEntityEntry entry, QueryDimension dimension, QueryFilter filter)
    {
        static bool IsMe(JToken t) => t.Type == JTokenType.String
                                      && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase);

        // Entity and dimension are compared by their literal names, so this rule applies to no
        // other entity or dimension.
        if (!string.Equals(entry.Entity, "achievements", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(dimension.Name, "owner", StringComparison.OrdinalIgnoreCase)
            || filter.Value == null)
        {
            return false;
        }

        // For 'in', every element must be "me". A mixed array such as ["me", 42] or an empty array
        // is not caught here and goes on to the value check.
        return filter.Op.ToLowerInvariant() switch
        {
            "eq" => IsMe(filter.Value),
            "in" => filter.Value is JArray a && a.Count > 0 && a.All(IsMe),
            _ => false,
        };
    }

    private static void ValidateFilterValue(QueryDimension dimension, QueryFilter filter, List<string> errors)
    {
        // Lowercasing lets the comparisons below use "notexists" and "notin" however the request
        // cased them.
        var op = filter.Op.ToLowerInvariant();
        var unary = op is "exists" or "notexists";
        if (unary)
        {
            // exists and notExists ignore any value that was supplied.
            return;
        }

        // A missing value and an explicit JSON null are treated alike.
        if (filter.Value == null || filter.Value.Type == JTokenType.Null)
        {
            errors.Add($"Filter on '{dimension.Name}' with '{filter.Op}' requires a value.");
            return;
        }

        switch (dimension.Kind)
        {
            case QueryDimensionKind.Time:
                if (op == "range")
                {
                    // The range object may omit either bound or set it to null, but not both. A
                    // from with no to passes.
                    if (filter.Value is not JObject range
                        || !IsIsoDateOrAbsent(range["from"])
                        || !IsIsoDateOrAbsent(range["to"])
                        || ((range["from"] is null or { Type: JTokenType.Null })
                            && (range["to"] is null or { Type: JTokenType.Null })))
                    {
                        errors.Add($"Filter on '{dimension.Name}': range value must be {{\"from\":\"YYYY-MM-DD\",\"to\":\"YYYY-MM-DD\"}} with at least one bound.");
                    }
                }
                else if (!IsIsoDate(filter.Value))
                {
                    errors.Add($"Filter on '{dimension.Name}': eq value must be an ISO date.");
                }
                break;
            case QueryDimensionKind.Author:
            case QueryDimensionKind.Individual:
                if (!IsAuthorValue(filter.Value, op))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be an integer id, \"me\", or an array of these for 'in'.");
                }
                break;
            // Status eq takes one integer id or keyword; 'in' needs a non-empty array of them.
            case QueryDimensionKind.Status:
                if (!IsStatusValue(filter.Value, op))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be an integer id, \"open\"/\"active\", \"closed\"/\"inactive\", or an array of these for 'in'.");
                }
                break;
            case QueryDimensionKind.Level:
                if (!IsIntValue(filter.Value, op))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be an integer level{(op == "in" ? " array" : string.Empty)}.");
                }
                break;
            case QueryDimensionKind.Org:
                // eq/in take an integer unit id or the unit's plain name.
                if (!IsUnitValue(filter.Value, op))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be an integer id or the unit's name{(op == "in" ? ", or an array of these" : string.Empty)}.");
                }
                break;
            // Only a string naming one of the fixed references passes; a numeric value fails the
            // type test.
            case QueryDimensionKind.Range:
                if (filter.Value.Type != JTokenType.String
                    || !RangeRefs.Contains(filter.Value.ToString(), StringComparer.OrdinalIgnoreCase))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be one of {string.Join(", ", RangeRefs)}.");
                }
                break;
            // Covers Type, Record and Workspace. Link never reaches here, since its only operators
            // are unary and return early above.
            default:
                if (!IsIntValue(filter.Value, op))
                {
                    errors.Add($"Filter on '{dimension.Name}': value must be an integer id{(op == "in" ? " array" : string.Empty)}.");
                }
                break;
        }
    }

    private static void ValidateMeasure(QueryEntityEntry entry, QueryMeasure? measure, List<string> errors)
    {
        if (measure == null)
        {
            return;
        }

        // An unknown function stops here, so the 'of' check doesn't add a second, misleading
        // error.
        if (!MeasureFunctions.Contains(measure.Fn, StringComparer.OrdinalIgnoreCase))
        {
            errors.Add($"Unknown measure function '{measure.Fn}'. Allowed: {string.Join(", ", MeasureFunctions)}.");
            return;
        }

        if (string.Equals(measure.Fn, "count", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Example: {fn avg} with no 'of', or with 'of' naming an expression the entry doesn't
        // register, adds one error. It lists the entry's measure names, or "(none)" when there are
        // none.
        if (measure.Of == null || entry.Measures.All(m => !string.Equals(m.Name, measure.Of, StringComparison.OrdinalIgnoreCase)))
        {
            errors.Add($"Measure '{measure.Fn}' requires 'of' naming a registered expression for '{entry.Entity}'. " +
                       $"Available: {(entry.Measures.Count > 0 ? string.Join(", ", entry.Measures.Select(m => m.Name)) : "(none)")}.");
        }
    }

    // A range block with nothing in it is no constraint at all.
    public static bool IsEmptyTimeRange(QueryTimeRange? timeRange)
        => timeRange == null || (timeRange.Named == null && timeRange.From == null && timeRange.To == null);

    // The same request with an empty time range block removed.
    public static QueryRecordsRequest WithoutEmptyTimeRange(QueryRecordsRequest request)
        => request.TimeRange != null && IsEmptyTimeRange(request.TimeRange)
            ? request with { TimeRange = null }
            : request;

    private static void ValidateTimeRange(QueryTimeRange? timeRange, List<string> errors)
    {
        // A null block, or one whose named, from and to are all null, constrains nothing and is
        // skipped.
        if (IsEmptyTimeRange(timeRange))
        {
            return;
        }

        // Named and absolute are exclusive. When named is set, from and to are not parsed, only
        // reported as a conflict.
        if (timeRange!.Named != null)
        {
            if (!NamedTimeRanges.Contains(timeRange.Named, StringComparer.OrdinalIgnoreCase))
            {
                errors.Add($"Unknown named timeRange '{timeRange.Named}'. Allowed: {string.Join(", ", NamedTimeRanges)}.");
            }

            if (timeRange.From != null || timeRange.To != null)
            {
                errors.Add("timeRange must be either named or absolute (from/to), not both.");
            }
            return;
        }

        // Each bound is parsed on its own, so two bad bounds add two errors.
        if (timeRange.From != null && !DateTime.TryParse(timeRange.From, out _))
        {
            errors.Add($"timeRange.from '{timeRange.From}' is not a parsable date.");
        }

        if (timeRange.To != null && !DateTime.TryParse(timeRange.To, out _))
        {
            errors.Add($"timeRange.to '{timeRange.To}' is not a parsable date.");
        }
    }

    /// <summary>
    /// Returns the first case-insensitive match by name, or null when the entry declares no such
    /// dimension. Callers treat null as unknown.
    /// </summary>
    private static QueryDimension? FindDimension(QueryEntityEntry entry, string name)
        => entry.Dimensions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A Date token appears when Json.NET turned the string into a date while reading. Numbers and
    /// other token types are rejected.
    /// </summary>
    private static bool IsIsoDate(JToken token) =>
        (token.Type == JTokenType.String || token.Type == JTokenType.Date)
        && DateTime.TryParse(token.ToString(), out _);

    /// <summary>
    /// A missing property and an explicit null both count as absent.
    /// </summary>
    private static bool IsIsoDateOrAbsent(JToken? token) => token == null || token.Type == JTokenType.Null || IsIsoDate(token);

    private static bool IsAuthorValue(JToken value, string op)
    {
        static bool One(JToken t) => t.Type == JTokenType.Integer
                                     || (t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase));

        // eq and ne take one value. in and notIn need a non-empty array whose items are each an
        // integer or "me".
        if (op is not ("in" or "notin"))
        {
            return One(value);
        }

        return value is JArray array && array.Count > 0 && array.All(One);
    }

    private static bool IsStatusKeyword(JToken token)
        => token.Type == JTokenType.String
            && (OpenStatusKeywords.Contains(token.ToString(), StringComparer.OrdinalIgnoreCase)
                || ClosedStatusKeywords.Contains(token.ToString(), StringComparer.OrdinalIgnoreCase));

    private static bool IsStatusValue(JToken value, string op)
    {
        // Keywords from both groups and integer ids may share one 'in' array, e.g. [3, "open",
        // "closed"].
        static bool One(JToken t) => t.Type == JTokenType.Integer || IsStatusKeyword(t);

        return op switch
        {
            "in" => value is JArray a && a.Count > 0 && a.All(One),
            _ => One(value),
        };
    }

    private static bool IsUnitValue(JToken value, string op)
    {
        // Blank or whitespace-only names are rejected; any other string passes as a unit name.
        static bool One(JToken t) => t.Type == JTokenType.Integer
                                     || (t.Type == JTokenType.String && !string.IsNullOrWhiteSpace(t.ToString()));

        return op switch
        {
            "in" => value is JArray a && a.Count > 0 && a.All(One),
            _ => One(value),
        };
    }

    /// <summary>
    /// Only Integer tokens count, so a float such as 3.0 or the string "3" is rejected.
    /// </summary>
    private static bool IsIntValue(JToken value, string op) =>
        op switch
        {
            "in" => value is JArray array && array.Count > 0 && array.All(t => t.Type == JTokenType.Integer),
            _ => value.Type == JTokenType.Integer,
        };
}
