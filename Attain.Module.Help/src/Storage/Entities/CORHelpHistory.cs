/*
 * History record holding an article's title, slug, content, order, parent, category and version
 * ids, with SetRecordId storing the given id in Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class CORHelpHistory : SharedHistory
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public string Content { get; set; }
    public int Order { get; set; }
    public int? ParentArticleId { get; set; }
    public int? CategoryId { get; set; }
    
    //reference for the AttainVersion is nullable
    public int? AttainVersionId { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
