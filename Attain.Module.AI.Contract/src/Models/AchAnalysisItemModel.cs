/*
 * One analysis finding: its text, a weight kept as a string, and a list of evidence that starts
 * empty.
 */
namespace Attain.Module.AI.Contract.Models;

public class AchAnalysisItemModel
{
    public string Text { get; set; }
    public string Weight { get; set; }
    public IList<AchAnalysisEvidenceModel> Evidence { get; set; } = new List<AchAnalysisEvidenceModel>();
}
