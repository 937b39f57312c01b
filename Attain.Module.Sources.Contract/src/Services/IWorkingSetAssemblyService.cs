using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Service for assembling WorkingSetPackage from parsed sources
/// </summary>
public interface IWorkingSetAssemblyService
{
	/// <summary>
	/// Assembles a complete WorkingSetPackage from all parsed sources
	/// </summary>
	/// <param name="tokenBudget">Maximum token budget for the assembled package</param>
	/// <param name="includeRecords">Whether to include record/message history</param>
	/// <param name="changedSince">Optional filter for records changed since this timestamp</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Assembled WorkingSetPackage ready for LLM consumption</returns>
	Task<WorkingSetPackageModel> AssembleWorkingSetAsync(
		int tokenBudget = 100000,
		bool includeRecords = true,
		System.DateTime? changedSince = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Assembles a WorkingSetPackage for a specific set of sources only
	/// </summary>
	/// <param name="request">Request specifying sources and cross-reference requirements</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Assembled WorkingSetPackage for the specified sources</returns>
	Task<WorkingSetPackageModel> AssembleWorkingSetForSourcesAsync(
		AssembleForRequest request,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets statistics about the current working set state
	/// </summary>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Statistics about parsed sources, token counts, and status</returns>
	Task<WorkingSetStatisticsModel> GetWorkingSetStatisticsAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Validates readiness for chat/inference operations
	/// </summary>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Validation result with readiness status and any issues</returns>
	Task<WorkingSetValidationResult> ValidateWorkingSetReadinessAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets titles for the specified source IDs
	/// </summary>
	/// <param name="sourceIds">Source IDs to get titles for</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Dictionary with Source ID as key and Title as value</returns>
	Task<IDictionary<int, string>> GetSourceTitlesAsync(IEnumerable<int> sourceIds, CancellationToken cancellationToken = default);
}
