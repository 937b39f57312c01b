/*
 * Aggregate count, total size, retrieval date range and unique file count over a set of artifacts.
 */
namespace Attain.Module.Sources.Contract.Models;

public class ArtifactStatisticsModel
{
    public int TotalCount { get; set; }
    public long TotalSizeBytes { get; set; }
    /// <summary>
    /// Nullable, so the date range can stay unset when no dates are available.
    /// </summary>
    public DateTime? EarliestRetrievedAt { get; set; }
    public DateTime? LatestRetrievedAt { get; set; }
    public int UniqueFileCount { get; set; }
}
