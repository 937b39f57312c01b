/*
 * Declares the synchronization service: both members take the same SyncModel and a cancellation
 * token, returning either reference data or the filter options.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services;

public interface ISynchronizationService : ICoreService, IServiceWithCache
{
	Task<ReferenceDataModel> GetReferenceDataAsync(SyncModel sync, CancellationToken cancellationToken = default);

	Task<SyncFilterModel> GetAllFilterOptionsAsync(SyncModel sync, CancellationToken cancellationToken = default);
}
