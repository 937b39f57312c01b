/*
 * Groups the chunk links found in one artifact, identified by id and name.
 */
namespace Attain.Contract.Models;

public class AchArtifactGroupModel
{
    public int ArtifactId { get; set; }
    public string ArtifactName { get; set; }
    public IList<AchArtifactLinkModel> Chunks { get; set; } = new List<AchArtifactLinkModel>();
}
