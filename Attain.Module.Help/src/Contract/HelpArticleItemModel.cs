using Attain.Core.Contract;
using System.Collections.Generic;

namespace Attain.Module.Help.Contract;

/// <summary>
/// Help article data container.
/// </summary>
public class HelpArticleItemModel
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public int id { get; set; } 

    /// <summary>
    /// Title of the article.
    /// </summary>
    public string title { get; set; } = string.Empty;
    
    /// <summary>
    /// Slug of the article.
    /// </summary>
    public string slug { get; set; } = string.Empty;
    
    /// <summary>
    /// Defines order of the article.
    /// </summary>
    public int order { get; set; }

    /// <summary>
    /// Id of the parent article. 
    /// </summary>
    public int? parentId { get; set; }
    
    /// <summary>
    /// Category of the article. 
    /// </summary>
    public HelpCategoryModel category { get; set; }

    /// <summary>
    /// Tags of the article.
    /// </summary>
    public ICollection<HelpTagModel> tags { get; set; } = new List<HelpTagModel>();
}
