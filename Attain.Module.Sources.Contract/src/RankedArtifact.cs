namespace Attain.Module.Sources.Contract
{
    /// <summary>
    /// The ranker's output: a scored, explainable selection.
    /// </summary>
    public sealed class RankedArtifact
    {
        /// <summary>The ranked artifact. <see cref="ArtifactCandidate.Source"/> carries the parent node when resolvable.</summary>
        public ArtifactCandidate Artifact { get; set; } = new();

        /// <summary>Final composite score.</summary>
        public double FinalScore { get; set; }

        /// <summary>Lexical relevance contribution.</summary>
        public double LexicalScore { get; set; }

        /// <summary>Capped 0–20 authority boost contribution.</summary>
        public double AuthorityBoost { get; set; }

        /// <summary>0–10 recency boost contribution.</summary>
        public double RecencyBoost { get; set; }

        /// <summary>+60 source-node Pinned.</summary>
        public double SourcePinnedBoost { get; set; }

        /// <summary>+100 artifact-level Pinned.</summary>
        public double ArtifactPinnedBoost { get; set; }

        public bool IsAnyPinned => Artifact?.IsPinned == true || Artifact?.Source?.IsPinned == true;

        /// <summary>Machine-readable reason codes (e.g. "lexical_chunk", "pinned_override").</summary>
        public List<string> ReasonCodes { get; set; } = new();
    }
}
