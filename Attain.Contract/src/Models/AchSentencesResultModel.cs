/*
 * Root of the sentence-link result tree for one AchId.
 */
namespace Attain.Contract.Models;

public class AchSentencesResultModel
{
    public int AchId { get; set; }
    public bool HasLinks { get; set; }
    /// <summary>
    /// False when LinkedSources is null or empty; true once it holds an entry.
    /// </summary>
    public bool HasLinkedSources => LinkedSources is { Count: > 0 };
    public IList<AchSentenceSourceGroupModel> Sources { get; set; } = new List<AchSentenceSourceGroupModel>();
    public IList<AchLinkedSourceModel> LinkedSources { get; set; } = new List<AchLinkedSourceModel>();
}
