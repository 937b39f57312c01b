/*
 * One search hit: its title, URL, snippet and an optional published date.
 */
namespace Attain.Module.AI.Contract.Models;

public class SearchResultModel
{
    public string Title { get; set; }
    public string Url { get; set; }
    public string Snippet { get; set; }
    public DateTime? PublishedDate { get; set; }
}
