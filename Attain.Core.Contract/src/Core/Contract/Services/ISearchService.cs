/*
 * Synchronous keyword search returning a count, or results for a tab starting at skip.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services
{
    public interface ISearchService : ICoreService, IServiceWithCache
    {
        SearchEngineCountModel GetCount(string keywords);
        SearchEngineResultsModel Find(string keywords, string tab, int skip);
    }
}
