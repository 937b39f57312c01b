/*
 * Describes one source for metadata views in three parts: its id, title and status, metadata for
 * its short and detailed summaries, and its artifact list with totals. The summary parts report
 * existence, counts and generation details rather than summary text, and artifacts report
 * location, type, size and extracted character count rather than content.
 */
namespace Attain.Module.Sources.Contract.Models;

public class SourceMetadataModel
{
    public SourceMetadataSourceModel Source { get; set; }
    public SourceSummaryMetadataCollectionModel Summaries { get; set; }
    public SourceArtifactMetadataCollectionModel Artifacts { get; set; }

}

public class SourceMetadataSourceModel
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public int StatusId { get; set; }
    public string StatusTitle { get; set; }
    public string StatusInternalRef { get; set; }
}

public class SourceSummaryMetadataCollectionModel
{
    public SourceSummaryMetadataModel Short { get; set; }
    public SourceSummaryMetadataModel Detailed { get; set; }
}

public class SourceSummaryMetadataModel
{
    /// <summary>
    /// Exists tells a missing summary apart from an empty one, since CharacterCount and TokenCount
    /// default to zero either way.
    /// </summary>
    public bool Exists { get; set; }
    public int CharacterCount { get; set; }
    public int TokenCount { get; set; }
    public DateTime? GeneratedAt { get; set; }
    public string GeneratedBy { get; set; }
}

public class SourceArtifactMetadataCollectionModel
{
    /// <summary>
    /// TotalCount and TotalSizeBytes are set independently of Items, so nothing in this model keeps
    /// them equal to Items.Count or the sum of sizes.
    /// </summary>
    public int TotalCount { get; set; }
    public long TotalSizeBytes { get; set; }
    public ICollection<SourceArtifactMetadataModel> Items { get; set; } = new List<SourceArtifactMetadataModel>();
}

public class SourceArtifactMetadataModel
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string OriginalUri { get; set; }
    public string StoragePath { get; set; }
    public string ContentType { get; set; }
    public string ArtifactType { get; set; }
    public long FileSizeBytes { get; set; }
    public DateTime RetrievedAt { get; set; }
    /// <summary>
    /// Nullable, so an artifact can be listed without an extracted character count.
    /// </summary>
    public int? ExtractedCharacterCount { get; set; }
}
