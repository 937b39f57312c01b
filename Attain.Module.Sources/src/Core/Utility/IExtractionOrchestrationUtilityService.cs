namespace Attain.Module.Sources.Core.Utility;

using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Services;

/// <summary>
/// Orchestrates text extraction for sources and their artifacts.
/// </summary>
public interface IExtractionOrchestrationUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Atomically queues extraction for a specified source and gets extraction status.
    /// </summary>
    /// <param name="sourceId">Id of Source to extract</param>
    /// <param name="progressHandler">Assignment point for progress updates on extraction.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>ExtractionStatusModel</returns>
    Task<ExtractionStatusModel> QueueExtractionForSourceAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Executes extraction of a given artifact.
    /// </summary>
    /// <param name="artifactId">Id of artifact to extract</param>
    /// <param name="progressHandler">Assignment point for progress updates on extraction.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>ExtractionResultModel</returns>
    Task<ExtractionResultModel> ExtractArtifactAsync(int artifactId, IProgressHandler progressHandler, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Gets count of unprocessed and total artifacts for source.
    /// </summary>
    /// <param name="sourceId">Id of Source for which to get extraction status.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>ExtractionStatusModel</returns>
    Task<ExtractionStatusModel> GetExtractionStatusAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines whether Source has extracted text to review.  
    /// </summary>
    /// <param name="artifactId">Id of Source in question.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>True if extracted text exists.</returns>
    Task<bool> ExtractionExistsAsync(int artifactId, CancellationToken cancellationToken = default);
}
