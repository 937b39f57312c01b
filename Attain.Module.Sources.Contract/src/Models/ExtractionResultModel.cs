/*
 * Outcome of extracting text from one artifact: success flag, failure reason, type, method used,
 * characters produced and elapsed time.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ExtractionResultModel
{
    public int ArtifactId { get; set; }
    public bool Success { get; set; }
    /// <summary>
    /// Unlike ArtifactType and ExtractionMethod, which start empty, FailureReason has no default
    /// and starts null.
    /// </summary>
    public string FailureReason { get; set; }
    public string ArtifactType { get; set; } = string.Empty;
    public string ExtractionMethod { get; set; } = string.Empty;
    public int CharacterCount { get; set; }
    public DateTime ExtractedAt { get; set; }
    public long ProcessingDurationMs { get; set; }
}
