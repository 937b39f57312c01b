/*
 * Groups sentence-level artifacts under their source, in the same way as the chunk grouping.
 */
namespace Attain.Contract.Models;

public class AchSentenceSourceGroupModel
{
    public int SourceId { get; set; }
    public string SourceTitle { get; set; }
    public IList<AchSentenceGroupModel> Artifacts { get; set; } = new List<AchSentenceGroupModel>();
}
