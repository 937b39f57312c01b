namespace Attain.Module.AI.Core.Query;

/// <summary>
/// LLM-produced structured query request, checked against the query registry
/// by <see cref="QueryRequestValidator"/>.
/// </summary>
public sealed record QueryRecordsRequest(
  string Entity,
  IReadOnlyList<QueryFilter> Filters,
  QueryMeasure? Measure,
  string? GroupBy,
  QueryTimeRange? TimeRange,
  int? Top,
  int? Skip
  );

/// <summary>Result of validating a request against the query registry.</summary>
public sealed record QueryValidationResult(IReadOnlyList<string> Errors)
{
  public bool IsValid => Errors.Count == 0;
}

// Another version of the validator: it repeats QueryRequestValidator.cs, which the callers use.
#if QUERY_VALIDATOR_REPEAT
/// <summary>
/// Validates an LLM-produced <see cref="QueryRecordsRequest"/> against the
/// query registry: known entity/dimensions, operators allowed per dimension,
/// measure functions, groupBy rules, time range parsing, pagination bounds.
/// </summary>
public static class QueryRequestValidator
{
  public const int MaxTop = 200;

  public static readonly IReadOnlyList<string> NamedTimeRanges = ["lastQuarter", "lastYear", "last2Years"];
  /// <summary>
  /// Dimension cohorts the caller may reference for 'range' filters.
  /// </summary>
  public static readonly IReadOnlyList<string> RangeRefs =
    ["my", "myManagers", "myDirectReports", "myAllReports", "myAndManagerAndDirectReports", "all"];
  public static readonly IReadOnlyList<string> OpenStatusKeywords = ["open", "active"];
  public static readonly IReadOnlyList<string> ClosedStatusKeywords = ["closed", "inactive"];
  private static readonly IReadOnlyList<string> MeasureFunctions = ["count", "avg", "min", "max"];

  public static QueryValidationResult Validate(QueryRecordsRequest request)
  {
    ArgumentNullException.ThrowIfNull(request);

    var errors = new List<string>();

    var entry = QueryRegistry.Get(request.Entity);
    if (entry is null)
    {
      errors.Add($"Unknown entity '{request.Entity}'. Known entities: {string.Join(", ", QueryRegistry.Entries.Select(e => e.Entity))}.");
      return new QueryValidationResult(errors);
    }

    foreach (var filter in request.Filters ?? Array.Empty<QueryFilter>())
      ValidateFilter(entry, filter, errors);

    ValidateMeasure(entry, request.Measure, errors);

    if (request.GroupBy is not null)
    {
      var groupDim = FindDimension(entry, request.GroupBy);
      if (groupDim is null)
        errors.Add($"Unknown groupBy dimension '{request.GroupBy}' for entity '{entry.Entity}'. " +
                   $"Groupable dimensions: {string.Join(", ", entry.Dimensions.Where(d => d.Groupable).Select(d => d.Name))}.");
      else if (!groupDim.Groupable)
        errors.Add($"Dimension '{groupDim.Name}' is not groupable.");

      if (request.Measure is null)
        errors.Add("groupBy requires a measure (e.g. count).");
    }

    ValidateTimeRange(request.TimeRange, errors);

    if (request.Top is { } top and (< 1 or > MaxTop))
      errors.Add($"top must be between 1 and {MaxTop}.");
    if (request.Skip is < 0)
      errors.Add("skip must be 0 or greater.");

    return new QueryValidationResult(errors);
  }

  /// <summary>
  /// Rewrites filters on status dimensions whose operator is a status keyword
  /// (e.g. op "open") into an "eq" filter carrying that keyword as its value.
  /// A filter is rewritten only when its value is absent or a keyword of the
  /// same open/closed group. Returns the request unchanged when no filter
  /// needs rewriting.
  /// </summary>
  public static QueryRecordsRequest NormalizeStatusKeywordOps(QueryRecordsRequest request)
  {
    ArgumentNullException.ThrowIfNull(request);

    var entry = QueryRegistry.Get(request.Entity);
    if (entry is null || request.Filters is null || !request.Filters.Any(f => IsKeywordOpForStatus(entry, f)))
      return request;

    return request with
    {
      Filters = request.Filters.Select(f =>
        !IsKeywordOpForStatus(entry, f)
          ? f
          : f with { Op = "eq", Value = new Newtonsoft.Json.Linq.JValue(f.Op) }).ToList()
    };
  }

  private static bool IsKeywordOpForStatus(QueryEntityEntry entry, QueryFilter filter)
  {
    if (FindDimension(entry, filter.Dimension)?.Kind != QueryDimensionKind.Status)
      return false;
    var group = StatusKeywordGroup(filter.Op);
    return group is not null &&
           (filter.Value is null ||
            filter.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null ||
            (filter.Value.Type == Newtonsoft.Json.Linq.JTokenType.String &&
             ReferenceEquals(StatusKeywordGroup(filter.Value.ToString()), group)));
  }

  /// <summary>The open/closed keyword group (OpenStatusKeywords/ClosedStatusKeywords) a status keyword belongs to, or null if not a keyword.</summary>
  private static IReadOnlyList<string>? StatusKeywordGroup(string word) =>
    OpenStatusKeywords.Contains(word, StringComparer.OrdinalIgnoreCase) ? OpenStatusKeywords
    : ClosedStatusKeywords.Contains(word, StringComparer.OrdinalIgnoreCase) ? ClosedStatusKeywords
    : null;

  private static void ValidateFilter(QueryEntityEntry entry, QueryFilter filter, List<string> errors)
  {
    var dim = FindDimension(entry, filter.Dimension);
    if (dim is null)
    {
      if (string.Equals(filter.Dimension, "range", StringComparison.OrdinalIgnoreCase))
        errors.Add($"'range' is not supported on '{entry.Entity}' (it is reachable through more than one security root); query without range, or ask about achievements/notes where range applies.");
      else
        errors.Add($"Unknown filter dimension '{filter.Dimension}' for entity '{entry.Entity}'. " +
                   $"Known dimensions: {string.Join(", ", entry.Dimensions.Select(d => d.Name))}.");
      return;
    }

    var allowedOps = dim.Kind switch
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
      _ => Array.Empty<string>()
    };

    if (!allowedOps.Contains(filter.Op, StringComparer.OrdinalIgnoreCase))
    {
      var statusHint = dim.Kind == QueryDimensionKind.Status && StatusKeywordGroup(filter.Op) is not null
        ? $" Status keywords go in value: {{\"op\":\"eq\",\"value\":\"{filter.Op}\"}}."
        : string.Empty;
      errors.Add($"Operator '{filter.Op}' is not allowed on dimension '{dim.Name}' ({dim.Kind}). " +
                 $"Allowed: {string.Join(", ", allowedOps)}.{statusHint}");
      return;
    }

    ValidateFilterValue(dim, filter, errors);
  }

  private static void ValidateFilterValue(QueryDimension dimension, QueryFilter filter, List<string> errors)
  {
    var op = filter.Op.ToLowerInvariant();
    if (op is "exists" or "notexists")
      return;

    if (filter.Value is null || filter.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
    {
      errors.Add($"Filter on '{dimension.Name}' with '{filter.Op}' requires a value.");
      return;
    }

    switch (dimension.Kind)
    {
      case QueryDimensionKind.Time:
        if (op == "range")
        {
          if (filter.Value is not Newtonsoft.Json.Linq.JObject rangeObj ||
              !IsIsoDateOrAbsent(rangeObj["from"]) || !IsIsoDateOrAbsent(rangeObj["to"]) ||
              (rangeObj["from"] is null && rangeObj["to"] is null))
            errors.Add($"Filter on '{dimension.Name}': range value must be {{\"from\":\"YYYY-MM-DD\",\"to\":\"YYYY-MM-DD\"}} with at least one bound.");
        }
        else if (!IsIsoDate(filter.Value))
        {
          errors.Add($"Filter on '{dimension.Name}': eq value must be an ISO date.");
        }
        break;

      case QueryDimensionKind.Author:
      case QueryDimensionKind.Individual:
        if (!IsAuthorValue(filter.Value, op))
          errors.Add($"Filter on '{dimension.Name}': value must be an integer id, \"me\", or an array of these for 'in'.");
        break;

      case QueryDimensionKind.Status:
        if (!IsStatusValue(filter.Value, op))
          errors.Add($"Filter on '{dimension.Name}': value must be an integer id, \"open\"/\"active\", \"closed\"/\"inactive\", or an array of these for 'in'.");
        break;

      case QueryDimensionKind.Level:
        if (!IsIntValue(filter.Value, op))
          errors.Add($"Filter on '{dimension.Name}': value must be an integer level{(op == "in" ? " array" : string.Empty)}.");
        break;

      case QueryDimensionKind.Range:
        if (filter.Value.Type != Newtonsoft.Json.Linq.JTokenType.String ||
            !RangeRefs.Contains(filter.Value.ToString(), StringComparer.OrdinalIgnoreCase))
          errors.Add($"Filter on '{dimension.Name}': value must be one of {string.Join(", ", RangeRefs)}.");
        break;

      default:
        if (!IsIntValue(filter.Value, op))
          errors.Add($"Filter on '{dimension.Name}': value must be an integer id{(op == "in" ? " array" : string.Empty)}.");
        break;
    }
  }

  private static void ValidateMeasure(QueryEntityEntry entry, QueryMeasure? measure, List<string> errors)
  {
    if (measure is null)
      return;

    if (!MeasureFunctions.Contains(measure.Fn, StringComparer.OrdinalIgnoreCase))
    {
      errors.Add($"Unknown measure function '{measure.Fn}'. Allowed: {string.Join(", ", MeasureFunctions)}.");
      return;
    }

    if (string.Equals(measure.Fn, "count", StringComparison.OrdinalIgnoreCase))
      return;

    if (measure.Of is null ||
        entry.Measures.All(m => !string.Equals(m.Name, measure.Of, StringComparison.OrdinalIgnoreCase)))
    {
      errors.Add($"Measure '{measure.Fn}' requires 'of' naming a registered expression for '{entry.Entity}'. " +
                 $"Available: {(entry.Measures.Count > 0 ? string.Join(", ", entry.Measures.Select(m => m.Name)) : "(none)")}.");
      return;
    }
  }

  private static void ValidateTimeRange(QueryTimeRange? timeRange, List<string> errors)
  {
    if (timeRange is null)
      return;

    if (timeRange.Named is not null)
    {
      if (!NamedTimeRanges.Contains(timeRange.Named, StringComparer.OrdinalIgnoreCase))
        errors.Add($"Unknown named timeRange '{timeRange.Named}'. Allowed: {string.Join(", ", NamedTimeRanges)}.");
      if (timeRange.From is not null || timeRange.To is not null)
        errors.Add("timeRange must be either named or absolute (from/to), not both.");
      return;
    }

    if (timeRange.From is null && timeRange.To is null)
    {
      errors.Add("timeRange requires either 'named' or at least one of 'from'/'to'.");
      return;
    }

    if (timeRange.From is not null && !DateTime.TryParse(timeRange.From, out _))
      errors.Add($"timeRange.from '{timeRange.From}' is not a parsable date.");
    if (timeRange.To is not null && !DateTime.TryParse(timeRange.To, out _))
      errors.Add($"timeRange.to '{timeRange.To}' is not a parsable date.");
  }

  private static QueryDimension? FindDimension(QueryEntityEntry entry, string name) =>
    entry.Dimensions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

  // --- JSON value shape helpers ---

  private static bool IsIsoDate(Newtonsoft.Json.Linq.JToken token) =>
    token.Type is Newtonsoft.Json.Linq.JTokenType.String or Newtonsoft.Json.Linq.JTokenType.Date &&
    DateTime.TryParse(token.ToString(), out _);

  private static bool IsIsoDateOrAbsent(Newtonsoft.Json.Linq.JToken? token) =>
    token is null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null || IsIsoDate(token);

  /// <summary>Integer id or the "me" magic value; non-empty arrays of these for "in"/"notIn".</summary>
  private static bool IsAuthorValue(Newtonsoft.Json.Linq.JToken value, string op)
  {
    bool One(Newtonsoft.Json.Linq.JToken t) =>
      t.Type == Newtonsoft.Json.Linq.JTokenType.Integer ||
      (t.Type == Newtonsoft.Json.Linq.JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase));

    if (op is "in" or "notin")
      return value is Newtonsoft.Json.Linq.JArray arr && arr.Count > 0 && arr.All(One);

    return One(value);
  }

  /// <summary>Open/closed status keyword string.</summary>
  private static bool IsStatusKeyword(Newtonsoft.Json.Linq.JToken token) =>
    token.Type == Newtonsoft.Json.Linq.JTokenType.String &&
    (OpenStatusKeywords.Contains(token.ToString(), StringComparer.OrdinalIgnoreCase) ||
     ClosedStatusKeywords.Contains(token.ToString(), StringComparer.OrdinalIgnoreCase));

  /// <summary>
  /// An integer status id or an open/closed keyword; a non-empty array of
  /// these for "in".
  /// </summary>
  private static bool IsStatusValue(Newtonsoft.Json.Linq.JToken value, string op)
  {
    bool One(Newtonsoft.Json.Linq.JToken t) =>
      t.Type == Newtonsoft.Json.Linq.JTokenType.Integer || IsStatusKeyword(t);

    if (op == "in")
      return value is Newtonsoft.Json.Linq.JArray arr && arr.Count > 0 && arr.All(One);

    return One(value);
  }

  private static bool IsIntValue(Newtonsoft.Json.Linq.JToken value, string op) =>
    op == "in"
      ? value is Newtonsoft.Json.Linq.JArray arr && arr.Count > 0 && arr.All(t => t.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
      : value.Type == Newtonsoft.Json.Linq.JTokenType.Integer;
}
#endif
