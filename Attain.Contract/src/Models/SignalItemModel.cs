/*
 * Describes one detected signal with its type, status, detection and resolution times, plain and
 * smart explanations, subject, and referenced item.
 */
namespace Attain.Contract.Models;

public class SignalItemModel
{
    public int Id { get; set; }
    public SignalTypeItemModel Type { get; set; }
    public StaItemModel Status { get; set; }
    public DateTime DetectedAt { get; set; }
    public DateTime? ResolvedAt { get; set; }
    public string? Explanation { get; set; }
    public string? SmartExplanation { get; set; }
    public string? SmartContext { get; set; }
    public string? Subject { get; set; }
    public int? RefItemId { get; set; }
    public string? RefItemTitle { get; set; }
    
    public IList<SignalEvidenceItemModel> EvidenceItems { get; set; }

    /// <summary>
    /// Starts EvidenceItems as an empty list. Type and Status have no initializer and are null
    /// until set.
    /// </summary>
    public SignalItemModel()
    {
        EvidenceItems = new List<SignalEvidenceItemModel>();
    }
}
