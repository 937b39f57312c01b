using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Business-logic service for orchestrating text extraction from artifacts.
/// Routes artifacts by content type (PDF, Image, PlainText) and coordinates
/// the upstream contracts (IPdfTextExtractionService, IOcrUtilityService)
/// plus storage (IArtifactTextStorageUtilityService).
/// </summary>
public interface ITextExtractionService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Extracts text from the supplied artifact bytes, stores the result,
    /// and returns the persisted record. Idempotent — calling twice for
    /// the same artifact replaces the prior extraction.
    /// </summary>
    Task<TextExtractionResult> ExtractTextAsync(int artifactId, byte[] artifactData, string contentType, Attain.Contract.IProgressHandler progressHandler, CancellationToken cancellationToken = default);

    /// <summary>
    /// List of content types this service can extract from.
    /// </summary>
    ICollection<string> GetSupportedContentTypes();
}
