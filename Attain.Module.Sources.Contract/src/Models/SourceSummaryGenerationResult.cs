/*
 * Record of one generated summary for a source: its type, text and token count, when and by whom
 * it was generated, and the source status at that time.
 */
namespace Attain.Module.Sources.Contract.Models;

public class SourceSummaryGenerationResult
{
    public int Id { get; set; }
    public int SourceId { get; set; }
    public string SummaryType { get; set; }
    public string SummaryText { get; set; }
    public int TokenCount { get; set; }
    public DateTime GeneratedAt { get; set; }
    public string GeneratedBy { get; set; }
    public int SourceStatusAtGen { get; set; }
}
