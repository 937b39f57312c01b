using System.Collections.Generic;

namespace Attain.Module.Sources.Core.ArtifactScoring
{
    /// <summary>
    /// A search query split the way <see cref="ArtifactScorer"/> matches it: lower-case word tokens,
    /// the pairs of adjacent tokens ("a b"), and the identifier-like tokens (letters with digits)
    /// that a hit must contain.
    /// </summary>
    public sealed class NormalizedQuery
    {
        public List<string> Unigrams { get; } = new List<string>();

        public List<string> Bigrams { get; } = new List<string>();

        public List<string> MustHaveTokens { get; } = new List<string>();
    }
}
