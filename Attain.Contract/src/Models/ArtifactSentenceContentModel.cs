/*
 * An artifact's sentences for one AchId, with the artifact and source ids and names. Sentences
 * starts as an empty list.
 */
namespace Attain.Contract.Models;

public class ArtifactSentenceContentModel
{
    public int AchId { get; set; }
    public int ArtifactId { get; set; }
    public int SourceId { get; set; }
    public string ArtifactName { get; set; }
    public string SourceTitle { get; set; }
    public IList<ArtifactSentenceContentItemModel> Sentences { get; set; } = new List<ArtifactSentenceContentItemModel>();
}
