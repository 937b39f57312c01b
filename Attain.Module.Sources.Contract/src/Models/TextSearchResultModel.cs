namespace Attain.Module.Sources.Contract.Models
{
    /// <summary>
    /// Per-occurrence snippet window for the exact-string source text search.
    /// <see cref="StartChar"/> is the 0-based char offset into the
    /// artifact's extracted text.
    /// </summary>
    public class TextSearchSnippetModel
    {
        public int StartChar { get; set; }

        public string Excerpt { get; set; } = string.Empty;
    }

    /// <summary>
    /// One artifact's contribution to a <see cref="TextSearchResultModel"/> —
    /// the per-artifact total plus its snippet windows.
    /// </summary>
    public class TextSearchArtifactResultModel
    {
        public int ArtifactId { get; set; }

        public string FileName { get; set; }

        /// <summary>Total occurrences in this artifact (not just the snippets shown).</summary>
        public int Count { get; set; }

        /// <summary>Snippets for this artifact.</summary>
        public List<TextSearchSnippetModel> Snippets { get; set; } = new();

        /// <summary>True when this artifact had more occurrences than snippets.</summary>
        public bool SnippetsTruncated { get; set; }
    }

    /// <summary>
    /// Per-source result of the exact-string source text search — the output
    /// of <c>SourceArtifactTextSearchService.SearchSourceTextAsync</c>
    /// and the per-source unit composed by the <c>sources.artifact.text_search</c>
    /// MCP tool. Result-envelope wrapping is added by the host-layer tool
    /// wrapper; this is the raw value.
    /// </summary>
    public class TextSearchResultModel
    {
        /// <summary>The Source this search ran against.</summary>
        public int SourceId { get; set; }

        /// <summary>The Source's title (for the caller's convenience).</summary>
        public string SourceTitle { get; set; }

        /// <summary>The (trimmed) term searched for.</summary>
        public string Term { get; set; } = string.Empty;

        public bool CaseInsensitive { get; set; }

        public bool Regex { get; set; }

        /// <summary>Sum of every artifact's <see cref="TextSearchArtifactResultModel.Count"/>.</summary>
        public int TotalOccurrences { get; set; }

        /// <summary>
        /// True when the occurrence cap was reached — occurrences were
        /// dropped, so <see cref="TotalOccurrences"/> is a lower bound.
        /// </summary>
        public bool Truncated { get; set; }

        /// <summary>
        /// Contributing artifacts.
        /// </summary>
        public List<TextSearchArtifactResultModel> PerArtifact { get; set; } = new();
    }
}
