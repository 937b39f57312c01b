using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Audit log for access events against artifact content.
/// </summary>
public class SOUArtifactAccessLog : SharedVersionable<int>
{
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to SOUArtifact.
    /// </summary>
    [ForeignKey("Artifact")]
    public int ArtifactId { get; set; }

    /// <summary>
    /// Navigation property to SOUArtifact.
    /// </summary>
    public virtual SOUArtifact Artifact { get; set; } = null!;

    /// <summary>
    /// Account performing the access (null for anonymous or system).
    /// </summary>
    public int? AccountId { get; set; }

    /// <summary>
    /// Timestamp of access.
    /// </summary>
    public DateTime AccessedAt { get; set; } // UTC

    /// <summary>
    /// Action type (e.g., "Read", "Download", "Delete", "ExtractText", "ExtractData").
    /// </summary>
    public string Action { get; set; } = string.Empty;

    /// <summary>
    /// Whether access succeeded.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Source IP address if applicable.
    /// </summary>
    public string? RemoteIp { get; set; }

    /// <summary>
    /// User agent string if applicable.
    /// </summary>
    public string? UserAgent { get; set; }

    /// <summary>
    /// Freeform note (e.g., "mandatory-reference=true", "context=control-catalog-build").
    /// </summary>
    public string? Note { get; set; }
}
