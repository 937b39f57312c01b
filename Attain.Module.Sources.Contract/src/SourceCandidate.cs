using System;
using System.Collections.Generic;

namespace Attain.Module.Sources.Contract
{
    /// <summary>
    /// Source input for the ranker. Flattens an assembled-package source entry
    /// plus its artifact entries (a SourceCandidate whose <see cref="Artifacts"/>
    /// list carries the artifact-level summaries, URLs, tags and pinned state).
    /// </summary>
    public sealed class SourceCandidate
    {
        public int SourceId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? Description { get; set; }

        /// <summary>The Source node's Summary text.</summary>
        public string? SummaryText { get; set; }

        public bool Accepted { get; set; }
        public DateTime AcceptedAt { get; set; }

        /// <summary>Authority rank: 1 (mandatory/strongest) … 5 (trivial/weakest).</summary>
        public int AuthorityLevel { get; set; }

        /// <summary>Source-node Pinned surface.</summary>
        public bool IsPinned { get; set; }

        public IReadOnlyList<ArtifactCandidate> Artifacts { get; set; } = new List<ArtifactCandidate>();
    }
}
