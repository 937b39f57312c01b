namespace Attain.Module.Sources.Contract
{
    /// <summary>
    /// Artifact input for the ranker, built from assembled-package artifact entries.
    /// </summary>
    public sealed class ArtifactCandidate
    {
        public int SourceId { get; set; }
        public int ArtifactId { get; set; }
        public string FileName { get; set; }
        public string? Url { get; set; }

        /// <summary>Per-artifact Summary text (the content-bearing unit).</summary>
        public string? SummaryText { get; set; }

        public string? Tags { get; set; }
        public bool IsPinned { get; set; }

        /// <summary>
        /// Source-level node this artifact belongs to. Null when an artifact
        /// entry has no resolvable parent source node.
        /// </summary>
        public SourceCandidate? Source { get; set; }
    }
}
