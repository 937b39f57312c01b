using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Tracks source-to-ACH link changes for audit. Version 2 schema.
/// </summary>
public class SOUSourceToAchHistory : SharedLinkHistory<int>
{
    /// <summary>Source identifier.</summary>
    public int? SourceId { get; set; }

    /// <summary>ACH identifier.</summary>
    public int? AchId { get; set; }

    /// <summary>Type of link (e.g., "mandatory-reference").</summary>
    public string? LinkType { get; set; }

    /// <summary>Optional context or reasoning for this link.</summary>
    public string? Notes { get; set; }
}
