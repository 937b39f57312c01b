/*
 * Groups artifacts under their source, so results nest as source, then artifact, then chunk link.
 */
namespace Attain.Contract.Models;

public class AchArtifactSourceGroupModel
{
    public int SourceId { get; set; }
    public string SourceTitle { get; set; }
    public IList<AchArtifactGroupModel> Artifacts { get; set; } = new List<AchArtifactGroupModel>();
}
