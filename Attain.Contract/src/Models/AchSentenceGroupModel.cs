/*
 * Groups the sentence links found in one artifact, identified by id and name.
 */
namespace Attain.Contract.Models;

public class AchSentenceGroupModel
{
    public int ArtifactId { get; set; }
    public string ArtifactName { get; set; }
    public IList<AchSentenceLinkModel> Sentences { get; set; } = new List<AchSentenceLinkModel>();
}
