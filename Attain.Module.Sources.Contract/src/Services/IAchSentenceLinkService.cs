using Attain.Contract;
using Attain.Contract.Models;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Sentence-link service — works over the <c>ac_sentence</c>
/// link table, the sentence-level peer of <c>IAchArtifactLinkService</c>
/// (keyed on (record, artifact, sentence)).
/// </summary>
public interface IAchSentenceLinkService
{
    /// <summary>
    /// Returns the sparse mark list for the record: every sentence that has
    /// at least one link row.
    /// </summary>
    Task<AchSentencesResultModel> GetAchSentencesAsync(int achId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk sentence sweep over the record's linked artifacts of the
    /// requested Sources.
    /// </summary>
    Task<AchSentencesResultModel> AnalyzeAchSentencesAsync(int achId, int[] sourceIds, IProgressHandler? progressHandler = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the artifact's persisted sentences without running a sweep.
    /// Read-only: it never writes a link.
    /// </summary>
    Task<ArtifactSentenceContentModel> GetArtifactSentencesContentAsync(int achId, int artifactId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sparse bulk set-links.
    /// Accepts a sparse list of (sentenceId, state) mutations where state is
    /// "linked", "not_applicable", or null/empty (unset).
    /// </summary>
    Task<AchSentencesResultModel> SetSentenceLinksAsync(int achId, int artifactId, SentenceLinkStateModel[] sentences, CancellationToken cancellationToken = default);
}
