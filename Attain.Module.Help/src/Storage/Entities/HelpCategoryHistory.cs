/*
 * Snapshot row for a category's title, slug, special flag and description, with SetRecordId
 * storing the given id in Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class HelpCategoryHistory : SharedHistory
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public bool Special { get; set; }
    public string Description { get; set; }
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
