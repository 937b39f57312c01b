namespace Attain.Module.Sources.Contract
{
    /// <summary>
    /// Ranking-function weights + token-budget tiers.
    /// </summary>
    public sealed class RankingConfig
    {
        /// <summary>+5.0 · exact phrase in source title.</summary>
        public const double SourceTitlePhraseWeight = 5.0;
        /// <summary>+3.0 · distinct meaningful token in source title.</summary>
        public const double SourceTitleTokenWeight = 3.0;
        /// <summary>+3.0 · exact phrase in source description.</summary>
        public const double SourceDescPhraseWeight = 3.0;
        /// <summary>+2.0 · distinct meaningful token in source description.</summary>
        public const double SourceDescTokenWeight = 2.0;
        /// <summary>+2.5 · exact phrase in artifact summary text (PRIMARY content-bearing source).</summary>
        public const double ArtifactSummaryPhraseWeight = 2.5;
        /// <summary>+1.5 · distinct meaningful token in artifact summary text.</summary>
        public const double ArtifactSummaryTokenWeight = 1.5;
        /// <summary>+2.0 · exact phrase in source-latest summary.</summary>
        public const double SourceSummaryPhraseWeight = 2.0;
        /// <summary>+1.0 · distinct meaningful token in source-latest summary.</summary>
        public const double SourceSummaryTokenWeight = 1.0;
        /// <summary>+1.0 · per matching tag.</summary>
        public const double TagTokenWeight = 1.0;
        /// <summary>+0.8 · per matching filename token.</summary>
        public const double FileNameTokenWeight = 0.8;
        /// <summary>+50 · exact item identifier mention.</summary>
        public const double IdHitBonus = 50.0;
        /// <summary>+5 · multi-phrase hits within ~12 tokens of each other in the same text.</summary>
        public const double ProximityBonus = 5.0;
        /// <summary>Token window for proximity checks.</summary>
        public const int ProximityWindowTokens = 12;
        /// <summary>Normalization divisor: maxTextScore / 200 saturates at 1.0.</summary>
        public const double NormDivisor = 200.0;
        /// <summary>+60 admin pin (source-node Pinned surface).</summary>
        public const double SourcePinnedBoost = 60.0;
        /// <summary>+100 curator pin (artifact-level Pinned surface).</summary>
        public const double ArtifactPinnedBoost = 100.0;
        /// <summary>Capped authority boost.</summary>
        public const double AuthorityBoostMax = 20.0;
        /// <summary>+10 · modified within last 7 days.</summary>
        public const double RecencyTier1 = 10.0;
        /// <summary>+6 · within 30 days.</summary>
        public const double RecencyTier2 = 6.0;
        /// <summary>+3 · within 90 days.</summary>
        public const double RecencyTier3 = 3.0;
        /// <summary>Max artifacts kept per source node (unless explicitly pinned).</summary>
        public const int MaxArtifactsPerSource = 2;
        /// <summary>Max artifacts per pinned source node.</summary>
        public const int MaxArtifactsPerSourceIfPinned = 4;
        /// <summary>Default top-k: 8.</summary>
        public const int DefaultTopK = 8;
        /// <summary>Default evidence token budget.</summary>
        public const int DefaultEvidenceTokenBudget = 8000;

        /// <summary>Top-N items that share the bigger tier.</summary>
        public const int TopTierItemCount = 2;
        /// <summary>Mid-N items sharing the smaller tier.</summary>
        public const int MidTierItemCount = 3;

        /// <summary>Per-pinned-item cap (~2000).</summary>
        public const int PinnedPerItemTokenBudget = 2000;
        /// <summary>Per-top item cap (~1400).</summary>
        public const int TopPerItemTokenBudget = 1400;
        /// <summary>Per-mid item cap (~1000).</summary>
        public const int MidPerItemTokenBudget = 1000;
        /// <summary>Minimum per item; floor below which an item is dropped (~600).</summary>
        public const int MinPerItemTokenBudget = 600;

        /// <summary>Hard floor; ranked artifacts scoring below this are dropped.</summary>
        public double MinScore { get; set; }

        /// <summary>Top-k cap applied after scoring (defaults to DefaultTopK).</summary>
        public int MaxResults { get; set; } = DefaultTopK;

        /// <summary>Token budget applied AFTER ranking (defaults to DefaultEvidenceTokenBudget).</summary>
        public int TokenBudget { get; set; } = DefaultEvidenceTokenBudget;
    }
}
