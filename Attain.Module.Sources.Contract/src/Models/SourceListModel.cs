/*
 * A page of SourceItemModel rows with TotalCount, PageSize and PageNumber for paging; Sources
 * starts as an empty list.
 */
namespace Attain.Module.Sources.Contract.Models;

public class SourceListModel
{
    public ICollection<SourceItemModel> Sources { get; set; } = new List<SourceItemModel>();
    public int TotalCount { get; set; }
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
}
