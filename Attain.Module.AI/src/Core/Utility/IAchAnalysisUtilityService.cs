using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility
{
	/// <summary>
	/// Service for managing ACH analyses.
	/// </summary>
	public interface IAchAnalysisUtilityService : IAiCoreUtilityService, IServiceWithCache
	{
		/// <summary>Retrieves an ACH analysis by achievement ID.</summary>
		Task<AchAnalysisModel> GetAsync(int achId, CancellationToken cancellationToken = default);

		/// <summary>Retrieves the history of analyses for an achievement.</summary>
		Task<ICollection<AchAnalysisModel>> GetHistoryAsync(int achId, CancellationToken cancellationToken = default);

		/// <summary>Analyzes an achievement and generates a new ACH analysis.</summary>
		Task<AchAnalysisModel> AnalyzeAsync(int achId, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);
	}
}
