namespace Attain.Module.Sources.Contract.Models;

/// <summary>
/// A sparse link-state mutation: a human's assignment of an arbitrary
/// sentence to linked / not-applicable / pending (unset).
/// </summary>
public class SentenceLinkStateModel
{
    /// <summary>The <c>ArtifactSentences</c> primary key (<c>ArtifactSentenceId</c>).</summary>
    public int ArtifactSentenceId { get; set; }

    /// <summary>
    /// "linked", "not_applicable", or null/empty (or "pending") to unset the
    /// mark.
    /// </summary>
    public string State { get; set; }
}

/// <summary>
/// Batch-set request for the sentence set-links endpoint.
/// </summary>
public class SetSentenceLinksRequest
{
    public int ArtifactId { get; set; }

    public SentenceLinkStateModel[] Sentences { get; set; }
}
