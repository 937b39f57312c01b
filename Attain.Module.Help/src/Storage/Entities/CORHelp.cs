/*
 * Defines a help article that can sit under a parent article, belong to an optional category and
 * version, and link to tags, together with its conversions into response models. OnCreateHistory
 * copies the article's current values into the history record it is handed. The extension methods
 * read a loaded entity and turn missing or zero references into null.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.Help.Storage.Entities;

public class CORHelp : SharedVersionableWithHistory<CORHelpHistory>
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Slug { get; set; }
    public string Content { get; set; }
    public int Order { get; set; }

    /// <summary>
    /// Null for a top-level article; CORHelpMapping ties this key to ParentArticle and SubArticles.
    /// </summary>
    public int? ParentArticleId { get; set; }
    public virtual CORHelp ParentArticle { get; set; }
    
    /// <summary>
    /// The attribute binds this nullable key to Category, so an article may have no category.
    /// </summary>
    [ForeignKey(nameof(Category))]
    public int? CategoryId { get; set; }
    public HelpCategory Category { get; set; }
    
    [ForeignKey(nameof(AttainVersion))]
    public int? AttainVersionId { get; set; }
    public HelpVersion AttainVersion { get; set; }
    
    public virtual ICollection<CORHelp> SubArticles { get; set; }
    public virtual ICollection<CORHelpToTag> Tags { get; set; }
    
    /// <summary>
    /// Exposes Id as the record identifier the versioning base class asks for.
    /// </summary>
    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Only scalar and key values are copied; the Tags and SubArticles collections are not carried
    /// into the snapshot.
    /// </summary>
    protected override void OnCreateHistory(CORHelpHistory history)
    {
        history.Title = Title;
        history.Slug = Slug;
        history.Content = Content;
        history.Order = Order;
        history.ParentArticleId = ParentArticleId;
        history.CategoryId = CategoryId;
        history.AttainVersionId = AttainVersionId;
    }
}

public static class CORHelpExtensions
{
    /// <summary>
    /// Builds the lighter list model without Content or audit fields; the Category and each link's
    /// Tag must already be loaded to appear.
    /// </summary>
    public static HelpArticleItemModel ToArticleItemModel(this CORHelp entity)
    {
        // Lifted comparison on the nullable keys: ParentArticleId 5 gives 5, while 0 or null gives
        // null, and category follows the same rule on CategoryId.
        return new HelpArticleItemModel
        {
            id = entity.Id,
            title = entity.Title,
            slug = entity.Slug,
            parentId = entity.ParentArticleId > 0 ? entity.ParentArticleId : null,
            order = entity.Order,
            category = entity.CategoryId > 0 ? entity.Category?.ToModel() : null,
            tags = entity.Tags?.Select(t => t.Tag.ToModel()).ToList()
        };
    }
    
    /// <summary>
    /// Same mapping as the item model plus Content and the audit fields, with CreatedBy and
    /// ModifiedBy formatted using the "D" specifier.
    /// </summary>
    public static HelpArticleModel ToArticleModel(this CORHelp entity)
    {
        return new HelpArticleModel
        {
            id = entity.Id,
            title = entity.Title,
            slug = entity.Slug,
            content = entity.Content,
            parentId = entity.ParentArticleId > 0 ? entity.ParentArticleId : null,
            order = entity.Order,
            createdAt = entity.CreatedAt,
            createdBy = entity.CreatedBy.ToString("D"),
            modifiedAt = entity.ModifiedAt,
            modifiedBy = entity.ModifiedBy.ToString("D"),
            category = entity.CategoryId > 0 ? entity.Category?.ToModel() : null,
            tags = entity.Tags?.Select(t => t.Tag.ToModel()).ToList()
        };
    }
}
