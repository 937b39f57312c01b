/*
 * Declares lookups and on-demand analysis for one achievement, addressed by its integer id.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Core.Utility;

public interface IAchAnalysisUtilityService : IAiCoreUtilityService, IServiceWithCache
{
    Task<AchAnalysisModel> GetAsync(Int32 achId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns past analyses as a collection, separate from the single result of GetAsync.
    /// </summary>
    Task<ICollection<AchAnalysisModel>> GetHistoryAsync(Int32 achId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a new analysis; the progress handler may be null.
    /// </summary>
    Task<AchAnalysisModel> AnalyzeAsync(Int32 achId, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);
}
