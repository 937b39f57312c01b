/*
 * Wraps one analysis result with its ids, an integer confidence, and who generated it and when.
 */
namespace Attain.Module.AI.Contract.Models;

public class AchAnalysisModel
{
    public int Id { get; set; }
    public int AchId { get; set; }
    public int Confidence { get; set; }
    public string GeneratedBy { get; set; }
    public DateTime GeneratedAt { get; set; }
    public AchAnalysisResultModel Result { get; set; }
}
