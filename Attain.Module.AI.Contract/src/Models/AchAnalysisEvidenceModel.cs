/*
 * Holds one evidence snippet, tied to an artifact and a chunk, with an optional page number.
 */
namespace Attain.Module.AI.Contract.Models;

public class AchAnalysisEvidenceModel
{
    public int ArtifactId { get; set; }
    public int ChunkId { get; set; }
    public string ArtifactName { get; set; }
    public string Snippet { get; set; }
    public int? Page { get; set; }
}
