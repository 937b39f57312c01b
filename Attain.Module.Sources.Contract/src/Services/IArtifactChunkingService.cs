namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Chunk + embed pipeline service.
/// </summary>
public interface IArtifactChunkingService
{
    /// <summary>
    /// Chunks, embeds, and persists chunks for one ArtifactText row.
    /// </summary>
    /// <returns>Chunk count persisted.</returns>
    Task<int> ChunkArtifactTextAsync(int artifactTextId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Iterates every ArtifactText row for the Source's artifacts and chunks each.
    /// </summary>
    Task<int> ChunkSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Chunks and embeds an ArtifactText row. When <paramref name="preSuppliedText"/>
    /// is supplied, it is used directly as the chunking input; when it is
    /// null/empty, behavior is that of <see cref="ChunkArtifactTextAsync"/>.
    /// </summary>
    /// <param name="artifactTextId">The artifact_text_id under which to persist the chunks.</param>
    /// <param name="preSuppliedText">The text to chunk (verbatim), or null.</param>
    /// <param name="cancellationToken">Propagated.</param>
    /// <returns>Chunk count persisted.</returns>
    Task<int> ChunkAndEmbedAsync(
        int artifactTextId,
        string? preSuppliedText,
        CancellationToken cancellationToken = default);
}
