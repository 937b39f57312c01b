/*
 * Reorder request made of an id array and an optional parent id.
 */
namespace Attain.Module.Help.Contract;

public class HelpArticleReorder
{
    public int[] articlesIds { get; set; }
    public int? parentId { get; set; }
}
