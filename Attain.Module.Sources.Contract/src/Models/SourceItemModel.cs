/*
 * Flat row for one source, carrying each lookup's id beside its title, plus acceptance details and
 * created and modified audit fields.
 */
namespace Attain.Module.Sources.Contract.Models;

public class SourceItemModel
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; }
    public int SourceTypeId { get; set; }
    public string SourceTypeTitle { get; set; }
    public int StatusId { get; set; }
    public string StatusTitle { get; set; }
    public int AuthorityLevelId { get; set; }
    public string AuthorityLevelTitle { get; set; }
    /// <summary>
    /// AcceptedAt and AcceptedBy are nullable, unlike the created and modified audit fields, which
    /// always hold a value.
    /// </summary>
    public DateTime? AcceptedAt { get; set; }
    public int? AcceptedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime ModifiedAt { get; set; }
    public int ModifiedBy { get; set; }
}
