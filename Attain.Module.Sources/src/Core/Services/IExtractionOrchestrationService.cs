/*
 * Queues extraction for a source, or extracts a single artifact directly. Both paths report
 * through a required progress handler. Status is read per source, while existence is checked per
 * artifact.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

public interface IExtractionOrchestrationService : IServiceWithCache, ISourcesCoreUtilityService
{
    Task<ExtractionStatusModel> QueueExtractionForSourceAsync(
        int sourceId,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken = default);

    Task<ExtractionResultModel> ExtractArtifactAsync(
        int artifactId,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken = default);

    Task<ExtractionStatusModel> GetExtractionStatusAsync(
        int sourceId,
        CancellationToken cancellationToken = default);

    Task<bool> ExtractionExistsAsync(
        int artifactId,
        CancellationToken cancellationToken = default);
}
