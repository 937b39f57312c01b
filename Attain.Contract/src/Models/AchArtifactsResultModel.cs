/*
 * Root of the chunk-link result tree for one AchId.
 */
namespace Attain.Contract.Models;

public class AchArtifactsResultModel
{
    public int AchId { get; set; }
    public bool HasLinks { get; set; }
    /// <summary>
    /// False when LinkedSources is null or empty, true when it has one or more entries.
    /// </summary>
    public bool HasLinkedSources => LinkedSources is { Count: > 0 };
    public IList<AchArtifactSourceGroupModel> Sources { get; set; } = new List<AchArtifactSourceGroupModel>();
    public IList<AchLinkedSourceModel> LinkedSources { get; set; } = new List<AchLinkedSourceModel>();
}
