namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Sentence + embed pipeline service.
///
/// Sentence-level peer of <see cref="IArtifactChunkingService"/> — MIRRORS that shape.
/// </summary>
public interface IArtifactSentenceService
{
    /// <summary>
    /// Sentences, embeds, and persists sentences for one artifact-text unit.
    /// </summary>
    /// <returns>Sentence count persisted.</returns>
    Task<int> SentenceArtifactTextAsync(int artifactTextId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Iterates every ArtifactText row for the Source's artifacts and sentences each.
    /// </summary>
    Task<int> SentenceSourceArtifactsAsync(int sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sentence peer of <c>ChunkAndEmbedAsync</c>. When <paramref name="preSuppliedText"/>
    /// is supplied, it is used directly as the sentencing input; when it is
    /// null/empty, behavior is that of <see cref="SentenceArtifactTextAsync"/>.
    /// </summary>
    /// <param name="artifactTextId">The artifact_text_id under which to persist the sentences.</param>
    /// <param name="preSuppliedText">The text to sentence (verbatim), or null.</param>
    /// <param name="cancellationToken">Propagated.</param>
    /// <returns>Sentence count persisted.</returns>
    Task<int> SentenceAndEmbedAsync(
        int artifactTextId,
        string? preSuppliedText,
        CancellationToken cancellationToken = default);
}
