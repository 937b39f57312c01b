/*
 * One link to an artifact chunk: optional page and match score, a snippet, the chunk texts, a
 * reason, a link type and a confirmation flag.
 */
namespace Attain.Contract.Models;

public class AchArtifactLinkModel
{
    public int LinkId { get; set; }
    public int ArtifactChunkId { get; set; }
    public int? Page { get; set; }
    public string Snippet { get; set; }
    public string[] Chunks { get; set; }
    public string Reason { get; set; }
    public double? MatchScore { get; set; }
    public string LinkType { get; set; }
    public bool Confirmed { get; set; }
}
