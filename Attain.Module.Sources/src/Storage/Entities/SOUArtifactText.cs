using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Extracted text from an artifact, one-to-one with SOUArtifact.
/// </summary>
public class SOUArtifactText : SharedVersionable<int>
{
    /// <summary>
    /// Database-generated identifier for the artifact text.
    /// </summary>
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
    /// The full extracted text content.
    /// </summary>
    public string? ExtractedText { get; set; }

    /// <summary>
    /// 'EncodingDetect', 'TikaAuto', 'DocXParser', 'PDFParse', 'HTMLStrip', 'HTMLP2ML', 'Manual'.
    /// </summary>
    public string? ExtractionMethod { get; set; }

    /// <summary>
    /// When extraction was performed (UTC).
    /// </summary>
    public DateTime ExtractedAt { get; set; }

    /// <summary>
    /// True if pipeline states "Extracted"; false on partial or failed extraction.
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Basic sanity metric.
    /// </summary>
    public int CharacterCount { get; set; }

    /// <summary>
    /// e.g., "v2.3.1".
    /// </summary>
    public string? ExtractorVersion { get; set; }

    /// <summary>
    /// If failed; null otherwise.
    /// </summary>
    public string? FailureReason { get; set; }

    /// <summary>
    /// For perf/obs; null if unknown.
    /// </summary>
    public long? ProcessingDurationMs { get; set; }

    /// <summary>
    /// Navigation property to chunks.
    /// </summary>
    public virtual ICollection<SOUArtifactChunk> Chunks { get; set; } = null!;

    /// <summary>
    /// Navigation property to sentences.
    /// </summary>
    public virtual ICollection<SOUArtifactSentence> Sentences { get; set; } = null!;
}
