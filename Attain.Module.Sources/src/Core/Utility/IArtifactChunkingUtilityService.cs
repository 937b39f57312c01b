using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Business-logic service for chunking artifact text into embeddable Etch windows.
/// Reads unchunked ArtifactTextModel records, splits them via IEtchMatcherRunnerService,
/// and persists each chunk as an ArtifactTextChunkModel via the storage repository.
/// Fires follow-on KPL embedding generation for chunks whose input SHA has changed.
/// </summary>
public interface IArtifactChunkingUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Chunks a single artifact-text record. Returns the number of chunks persisted.
    /// Idempotent: replaces existing chunks.
    /// </summary>
    Task<int> ChunkArtifactTextAsync(int artifactTextId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bootstrap helper: chunks every unchunked artifact-text record for a source.
    /// </summary>
    Task<int> ChunkSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Chunks a single artifact-text record and optionally uses provided text for embedding generation. Returns the number of chunks persisted.
    /// Idempotent: replaces existing chunks.
    /// </summary>
    Task<int> ChunkAndEmbedAsync(int artifactTextId, string preSuppliedText, CancellationToken cancellationToken = default);
}
