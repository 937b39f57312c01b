/*
 * One piece of evidence for a signal: an evidence type, a reference table and id, and a reason.
 */
namespace Attain.Contract.Models;

public class SignalEvidenceItemModel
{
    public int Id { get; set; }
    public EvidenceTypeItemModel? EvidenceType { get; set; }
    public string? RefTable { get; set; }
    public int RefId { get; set; }
    public string? Reason { get; set; }
}
