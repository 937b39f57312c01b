using Attain.Contract;
using Attain.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Artifact-link service — works over the <c>ac_artifact</c> link table,
/// keyed on (record, artifact).
/// </summary>
public interface IAchArtifactLinkService
{
    /// <summary>
    /// Returns the artifacts linked to the given record.
    /// </summary>
    Task<AchArtifactsResultModel> GetAchArtifactsAsync(int achId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk analyze: links the extracted texts of the requested Accepted
    /// Sources to the record.
    /// </summary>
    Task<AchArtifactsResultModel> AnalyzeAchAsync(int achId, int[] sourceIds, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);
}
