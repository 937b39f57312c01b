using Melritia.Contract;
using Melritia.Core.Contract;
using Melritia.Module.Sources.Contract.Models;

namespace Melritia.Module.Sources.Core.Services;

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
