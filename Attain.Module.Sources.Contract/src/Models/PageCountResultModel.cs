namespace Attain.Module.Sources.Contract.Models
{
    /// <summary>
    /// Total-page report for one extracted artifact — the output of
    /// <c>IArtifactTextService.GetPageCountAsync</c> and the
    /// <c>sources.artifact.page_count</c> MCP tool. Result-envelope wrapping is
    /// added by the host-layer tool wrapper; this is the raw value.
    /// </summary>
    public class PageCountResultModel
    {
        /// <summary>The artifact whose page count is being reported.</summary>
        public int ArtifactId { get; set; }

        /// <summary>The artifact's file name (for the caller's convenience).</summary>
        public string FileName { get; set; }

        /// <summary>
        /// Total pages, or null when the artifact has no page concept at all
        /// (the extraction's <c>ArtifactTextPages</c> is empty / absent).
        /// </summary>
        public int? PageCount { get; set; }
    }
}
