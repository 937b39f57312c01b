using Attain.Contract;
using Attain.Core.Contract;
using Attain.Contract.Models;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for source AI analysis.
/// </summary>
public interface IAchSentenceLinkUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{   
    /// <summary>
    /// Fetches existing source links for an ACH matrix.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An ArtifactsResultModel containing matched and unlinked sentences.</returns>
    Task<AchSentencesResultModel> GetAchSentencesAsync(
        int achId, 
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs AI analysis to link source sentences to an ACH.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="sourceIds">Ids of Sources to analyze.</param>
    /// <param name="progressHandler">Handler to get progress info.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>An SourcesResultModel containing matched and unlinked sentences.</returns>
    Task<AchSentencesResultModel> AnalyzeAchSentencesAsync(
        int achId,
        int[] sourceIds, 
        IProgressHandler? progressHandler = null,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Retrieves per-sentence content and saved link state for a specific source.
    /// Used by the sentence-level highlighter UI.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="artifactId">Source (artifact) id.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Artifact sentences with overlap status against the specified ACH.</returns>
    Task<ArtifactSentenceContentModel> GetArtifactSentencesContentAsync(
        int achId,
        int artifactId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Atomically replaces the set of sentence links for a given (achId, artifactId) pair.
    /// Sentence-level exclusions arriving from the UI are translated to chunk-level by the repository.
    /// </summary>
    /// <param name="achId">The ACH matrix id.</param>
    /// <param name="artifactId">Artifact id.</param>
    /// <param name="sentences">Sentence state array.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>Updated saved sentence link state.</returns>
    Task<AchSentencesResultModel> SetSentenceLinksAsync(
        int achId,
        int artifactId,
        SentenceLinkStateModel[] sentences,
        CancellationToken cancellationToken = default);
}
