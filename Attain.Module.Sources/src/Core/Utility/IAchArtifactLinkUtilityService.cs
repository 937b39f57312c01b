using Attain.Contract;
using Attain.Core.Contract;
using Attain.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for source sentence AI analysis.
/// </summary>
public interface IAchArtifactLinkUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Fetches existing source sentence links for an ACH matrix.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An ArtifactsResultModel containing matched and unlinked sentences.</returns>
    Task<AchArtifactsResultModel> GetAchArtifactsAsync(
        int achId, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs AI analysis to link sources to an ACH.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="sourceIds">Array of Source ids to analyze.</param>
    /// <param name="progressHandler">Handler to get progress info.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An ArtifactsResultModel containing matched and unlinked sentences.</returns>
    Task<AchArtifactsResultModel> AnalyzeAchAsync(
        int achId,
        int[] sourceIds, 
        IProgressHandler? progressHandler = null,
        CancellationToken cancellationToken = default);
}
