/*
 * Groups an analysis summary and confidence with five lists of findings, all of
 * AchAnalysisItemModel. Each list is initialised empty, so readers can enumerate them without null
 * checks unless a caller assigns null.
 */
namespace Attain.Module.AI.Contract.Models;

public class AchAnalysisResultModel
{
    public string Summary { get; set; }
    public int Confidence { get; set; }
    public IList<AchAnalysisItemModel> Risks { get; set; } = new List<AchAnalysisItemModel>();
    public IList<AchAnalysisItemModel> Opportunities { get; set; } = new List<AchAnalysisItemModel>();
    public IList<AchAnalysisItemModel> Recommendations { get; set; } = new List<AchAnalysisItemModel>();
    public IList<AchAnalysisItemModel> MissingInformation { get; set; } = new List<AchAnalysisItemModel>();
    public IList<AchAnalysisItemModel> SuggestedUpdates { get; set; } = new List<AchAnalysisItemModel>();
}
