/*
 * Per-source roll-up of extraction progress: artifact counts by outcome, an all-complete flag and
 * the individual ExtractionResultModel entries.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ExtractionStatusModel
{
    public int SourceId { get; set; }
    public int TotalArtifacts { get; set; }
    public int ExtractedCount { get; set; }
    public int FailedCount { get; set; }
    public int PendingCount { get; set; }
    public bool AllComplete { get; set; }
    public List<ExtractionResultModel> Results { get; set; } = new();
}
