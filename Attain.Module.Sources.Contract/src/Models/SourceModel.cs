using Attain.Contract.Models;

namespace Attain.Module.Sources.Contract.Models;

public class SourceModel
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; }
    public SourceTypeModel SourceType { get; set; }
    public StaItemModel Status { get; set; }
    public SourceAuthorityModel AuthorityLevel { get; set; }
    public SourceSummaryModel Summary { get; set; }

    /// <summary>
    /// Latest generated Short summary text (null if none has been generated yet).
    /// Read model, not persisted as-is. Exposed so clients can compare a
    /// generated summary against an existing one and present a diff before
    /// the human commits to re-generating.
    /// </summary>
    public string SummaryText { get; set; }
}

public class SourceSummaryModel
{
    public SourceItemModel Source { get; set; }
    public int ArtifactCount { get; set; }
    public long TotalSizeBytes { get; set; }
    public DateTime? LatestArtifactDate { get; set; }
}
