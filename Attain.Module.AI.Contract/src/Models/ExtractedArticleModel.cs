/*
 * Holds an article pulled from a page; title and content default to empty, while the links, date
 * and author may be null.
 */
namespace Attain.Module.AI.Contract.Models;

public class ExtractedArticleModel
{
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public List<string> Links { get; set; }
    public DateTime? PublishedDate { get; set; }
    public string Author { get; set; }
}
