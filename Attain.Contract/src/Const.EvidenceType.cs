// ReSharper disable InconsistentNaming
#pragma warning disable S1104

namespace Attain.Contract;

/// <summary>
/// Evidence keys as lower-case hyphenated strings; no two members share a value, so a lookup by
/// string matches one member.
/// </summary>
public static class EvidenceTypeConst
{
    // Structural/content signals
    public const string AgeThreshold = "age-threshold";
    /// <summary>
    /// The value is "missing-dependency" although the member is MissingRelation, so matching must
    /// go by the string.
    /// </summary>
    public const string MissingRelation = "missing-dependency";
    public const string StatusInconsistency = "status-inconsistency";
    public const string StaleActivity = "stale-activity";
    public const string MissingOwner = "missing-owner";
    public const string OwnerChurn = "owner-churn";

    public const string SinglePointOfFailure = "single-point-of-failure";
    public const string SingleDirectSupport = "single-direct-support";
    public const string UpstreamChokePoint = "upstream-choke-point";
    public const string NoParallelPaths = "no-parallel-paths";
    public const string ExcessiveDepth = "excessive-depth";
    /// <summary>
    /// ExcessiveDepth, ExcessiveDependencyDepth and MaxDependencyDepth are three different strings,
    /// so one cannot stand in for another.
    /// </summary>
    public const string ExcessiveDependencyDepth = "excessive-dependency-depth";
    public const string MaxDependencyDepth = "max-dependency-depth";
    /// <summary>
    /// HighFanIn, ExcessiveFanIn and FanInCount are likewise three separate keys with distinct
    /// values.
    /// </summary>
    public const string HighFanIn = "high-fan-in";
    public const string ExcessiveFanIn = "excessive-fan-in";
    public const string FanInCount = "fan-in-count";

    // Document-sourced AA candidate metadata
    public const string UnmappedCommitment = "unmapped-commitment";
    /// <summary>
    /// These keys name metadata items that go with a candidate rather than a structural problem,
    /// and their strings do not overlap with the keys above.
    /// </summary>
    public const string WeakSemanticMatch = "weak-semantic-match";
    public const string SourceAcceptedAt = "source-accepted-at";
    public const string SourceAuthorityLevel = "source-authority-level";
    public const string CommitmentExcerpt = "commitment-excerpt";
    public const string SemanticSimilarityScore = "semantic-similarity-score";
}
