/*
 * One text extraction for an artifact, linked back by ArtifactId, with its method, time,
 * completeness flag and character count.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ArtifactTextModel
{
    public int Id { get; set; }
    public int ArtifactId { get; set; }
    public string ExtractedText { get; set; }
    public string ExtractionMethod { get; set; }
    public DateTime ExtractedAt { get; set; }
    public bool IsComplete { get; set; }
    public int CharacterCount { get; set; }
}
