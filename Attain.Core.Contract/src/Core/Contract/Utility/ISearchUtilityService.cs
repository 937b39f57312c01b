/*
 * Declares keyword search: a count model for the keywords, and result pages picked by tab name and
 * skip offset.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;

public interface ISearchUtilityService : IUtilityService, IServiceWithCache
{
    SearchEngineCountModel GetCount(string keywords);
    SearchEngineResultsModel Find(string keywords, string tab, int skip);
}
