/*
 * A page of search results plus the keywords and search tab used.
 */
namespace Attain.Contract.Models
{
    public class SearchEngineResultsModel: PageableListModel<SearchEngineResultModel>
    {
        public string Keywords { get; set; }
        public string SearchTab { get; set; }
    }
}
