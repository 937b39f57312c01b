namespace Attain.Module.Sources.Contract.Models
{
    /// <summary>
    /// Single-page slice of an extracted artifact, the output of
    /// <c>IArtifactTextService.GetPageContentAsync</c> and the
    /// <c>sources.artifact.page_content</c> MCP tool. Result-envelope wrapping
    /// is added by the host-layer tool wrapper; this is the raw value.
    /// </summary>
    public class PageContentResultModel
    {
        /// <summary>The artifact that was sliced.</summary>
        public int ArtifactId { get; set; }

        /// <summary>The artifact's file name (for the caller's convenience).</summary>
        public string FileName { get; set; }

        /// <summary>The 1-based page that was returned. Echoes the request.</summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// Total pages in the artifact. -1 when the artifact has no page
        /// concept at all (e.g. the extraction has no per-character page
        /// index); 0 when a page index exists but yields no pages.
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// True when the requested page was resolved against the extraction's
        /// page index and returned. False when the artifact has no
        /// <c>ArtifactTextPages</c> rows for its (only) extraction — the caveat
        /// path, see <see cref="Message"/>.
        /// </summary>
        public bool Found { get; set; }

        /// <summary>The page's text; empty when <see cref="Found"/> is false.</summary>
        public string Text { get; set; }

        /// <summary>
        /// Human-readable caveat/detail. Populated when <see cref="Found"/> is
        /// false (no page index) or when the request itself was invalid (unknown
        /// artifact id, page below 1 or above <see cref="PageCount"/>).
        /// </summary>
        public string Message { get; set; }
    }
}
