/*
 * The type of one piece of signal evidence: id, internal reference and title.
 */
namespace Attain.Contract.Models;

public class EvidenceTypeItemModel
{
    public int Id { get; set; }
    public string? InternalRef { get; set; }
    public string? Title { get; set; }
}
