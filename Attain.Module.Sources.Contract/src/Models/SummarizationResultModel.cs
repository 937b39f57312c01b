namespace Attain.Module.Sources.Contract.Models;

public class SummarizationResultModel
{
    public bool Success { get; set; }
    public int? ShortSummaryId { get; set; }
    public int? DetailedSummaryId { get; set; }
    public int ShortSummaryTokens { get; set; }
    public int DetailedSummaryTokens { get; set; }
    public string FailureReason { get; set; }
    public long ProcessingDurationMs { get; set; }

    /// <summary>
    /// Per-type results for the typed-extraction path. Short/Detailed-only
    /// code paths may leave this null.
    /// </summary>
    public List<TypedSummaryResultModel> TypedResults { get; set; }
}

/// <summary>
/// Per-type summarization result for the source-extraction loop.
/// </summary>
public class TypedSummaryResultModel
{
    /// <summary>
    /// Short, Detailed, Goals, Commitments, Owners, Risks, Decisions, or Custom:{OperatorKey}.
    /// </summary>
    public string SummaryType { get; set; } = string.Empty;

    public int? SummaryId { get; set; }
    public int TokenCount { get; set; }

    /// <summary>Typed entry count for this summary (null for Short/Detailed).</summary>
    public int? ItemCount { get; set; }
    public bool Success { get; set; }
    public string FailureReason { get; set; }
}
