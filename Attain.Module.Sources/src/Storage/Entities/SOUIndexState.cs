using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Tracks whether each Source has completed each pipeline stage
/// (Chunking Lambda output, Embedding Lambda output, OpenSearch index).
///
/// Sources have their own internal processing status (Draft, Submitted, Processing,
/// Error, etc.) managed separately. This table is read by the Source List Agent
/// to determine which Sources are query-ready across all three pipeline stages.
/// </summary>
public class SOUIndexState : SharedVersionable<int>
{
    /// <summary>
    /// Discreet foreign key to the Source (1:1 relationship).
    /// </summary>
    [ForeignKey("Source")]
    public int SourceId { get; set; }

    /// <summary>
    /// Navigation property to Source.
    /// </summary>
    public virtual SOUSource Source { get; set; } = null!;

    /// <summary>
    /// True when the Chunking Lambda has successfully chunked the Source's extracted text.
    /// False on all Sources until first chunked.
    /// </summary>
    public bool Chunked { get; set; }

    /// <summary>
    /// True when the Embedding Lambda has successfully embedded all Chunks.
    /// </summary>
    public bool Embedded { get; set; }

    /// <summary>
    /// True when the OpenSearch Source Index Lambda has successfully indexed the Source's Chunks.
    /// Only then is the Source returned by the Source List Agent as query-ready.
    /// </summary>
    public bool Indexed { get; set; }

    /// <summary>
    /// When this Source's index state was last evaluated or updated.
    /// Useful for detecting stale or stuck Sources in a monitoring/audit context.
    /// </summary>
    public DateTime? LastCheckedAt { get; set; }
}
