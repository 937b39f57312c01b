namespace Attain.Module.Sources.Contract.Models
{
    /// <summary>
    /// Evidence-layer search hit (the <c>retrieval.evidence.search</c> MCP tool result).
    /// </summary>
    public class SearchResultChunkModel
    {
        public int SourceId { get; set; }

        public string SourceTitle { get; set; }

        public int ArtifactId { get; set; }

        public string ArtifactName { get; set; }

        public int ArtifactTextId { get; set; }

        public int ChunkId { get; set; }

        public int ChunkIndex { get; set; }

        public int StartChar { get; set; }

        public int EndChar { get; set; }

        /// <summary>1-based page number when the source is paginated; null otherwise.</summary>
        public int? PageNumber { get; set; }

        /// <summary>Fused retrieval score.</summary>
        public double Score { get; set; }

        /// <summary>The chunk's own text.</summary>
        public string Text { get; set; } = string.Empty;
    }
}
