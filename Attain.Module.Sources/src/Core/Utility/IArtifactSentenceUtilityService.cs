using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Business-logic service for Atun-segmenting artifact text and persisting sentence embeddings.
/// Drives the sentence-level KPL ingestion pipeline complementing the Etch-window pipeline used
/// by IArtifactChunkingUtilityService.
/// </summary>
public interface IArtifactSentenceUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Atun-sentences a single artifact-text record. Returns the number of sentences persisted.
    /// Idempotent: replaces existing sentences.
    /// </summary>
    Task<int> SentenceArtifactTextAsync(int artifactTextId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bootstrap helper: sentence-extracts every unprocessed artifact-text record for a source.
    /// </summary>
    Task<int> SentenceSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Atun-sentences a single artifact-text record and optionally uses provided text for embedding generation. Returns the number of sentence persisted.
    /// Idempotent: replaces existing sentence.
    /// </summary>
    Task<int> SentenceAndEmbedAsync(int artifactTextId, string preSuppliedText, CancellationToken cancellationToken = default);
}
