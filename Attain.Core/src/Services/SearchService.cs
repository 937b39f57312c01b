/*
 * Runs keyword search synchronously through Utility.Search: one method returns result counts, the
 * other returns one tab of results. The class is declared for export under ISearchService and
 * ICoreService with DependencyScope.Scoped.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(ISearchService), typeof(ICoreService), DependencyScope.Scoped)]
	public class SearchService : CoreService, ISearchService
	{
		public SearchService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("get search results count for keywords '{keywords}'")]
		public SearchEngineCountModel GetCount(string keywords)
		{
			return Utility.Search.GetCount(keywords);
		}

		[LogBefore("search for keywords '{keywords}' in tab '{tab}' skipping {skip} results")]
		public SearchEngineResultsModel Find(string keywords, string tab, int skip)
		{
			// skip is the number of results passed over before this page, as the log text states.
			return Utility.Search.Find(keywords, tab, skip);
		}
	}
}
