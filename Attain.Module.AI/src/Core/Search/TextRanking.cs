/*
 * Turns text into lowercase, stop-filtered, stemmed terms and uses them in three ways. Terms feeds
 * indexing and queries, LikeFragments builds prefixes for a database prefilter, and Bm25 scores a
 * row from its term counts plus scope statistics the caller supplies. Snippet cuts a preview
 * around the first token whose stem is among the query terms. All methods share the token regex,
 * the stop list and Stem, so changing any of these changes indexing, prefiltering and scoring
 * together.
 */
using System.Text.RegularExpressions;

namespace Attain.Module.AI.Core.Search
{
    /// <summary>
    /// Okapi BM25 scoring over the tenant's already-indexed content chunks. Every
    /// statistic it needs is computed relative to the FILTERED candidate set, so
    /// the score measures relevance within the scope — identical formula whether
    /// one source is in scope or all of the tenant's indexed sources.
    /// <para/>
    /// Deliberate scope: no query-side tf, a smoothed (always non-negative)
    /// idf, document length measured in stemmed tokens, and exact stemmed matching
    /// only — no synonyms, typo tolerance, or phonetics.
    /// </summary>
    public static class TextRanking
    {
        /// <summary>
        /// K1 limits how much repeated terms add to a score; B sets how strongly a length above the
        /// scope average lowers it.
        /// </summary>
        public const double K1 = 1.2;
        public const double B = 0.75;
        public const int SnippetLength = 280;

        /// <summary>
        /// Matches runs of letters and digits only, so punctuation splits words: "don't" gives
        /// "don" and "t".
        /// </summary>
        private static readonly Regex TokenPattern =
            new(@"[\p{L}\p{N}]+", RegexOptions.Compiled);

        private static readonly Regex Whitespace =
            new(@"\s+", RegexOptions.Compiled);

        // Function words only — content words like "policy"/"approve" often ARE the
        // signal in this domain, so the list stops at grammatical filler.
        private static readonly HashSet<string> StopWords = new(StringComparer.Ordinal)
        {
            "a", "about", "an", "and", "are", "as", "at", "be", "by", "can", "did", "do", "does",
            "for", "from", "how", "i", "in", "is", "it", "its", "me", "my", "of", "on", "or",
            "our", "so", "that", "the", "there", "this", "to", "us", "was", "we", "what", "when",
            "where", "which", "who", "why", "will", "with", "you", "your", "attain"
        };

        /// <summary>
        /// Lowercased, stop-filtered, lightly stemmed terms. Stemming runs BOTH at
        /// index time and query time so "conduct" and "conducted" share one key.
        /// </summary>
        public static IEnumerable<string> Terms(string? text)
        {
            // Lazy: nothing runs until the result is enumerated, and each enumeration rescans the
            // text; a repeated word is yielded every time it occurs.
            foreach (Match match in TokenPattern.Matches(text ?? string.Empty))
            {
                var raw = match.Value.ToLowerInvariant();

                // An ordinal lookup works here because the token is already lowercased.
                if (StopWords.Contains(raw))
                    continue;

                yield return Stem(raw);
            }
        }

        /// <summary>
        /// Raw, stop-filtered token prefixes for the server-side LIKE helper, cut
        /// using the same stemming as <see cref="Terms"/>, so the prefilter
        /// can never drop a row the BM25 pass would have scored.
        /// </summary>
        public static IReadOnlyList<string> LikeFragments(string? text)
        {
            var fragments = new List<string>();

            foreach (Match match in TokenPattern.Matches(text ?? string.Empty))
            {
                var raw = match.Value.ToLowerInvariant();

                if (StopWords.Contains(raw))
                    continue;

                var stem = Stem(raw);

                // A stem of three or more letters ending in a consonant and y also covers the ies
                // spelling, so that final y is left out of the comparison.
                var shared = stem.Length >= 3 && stem.EndsWith('y') && !"aeiou".Contains(stem[^2]) ? stem[..^1] : stem;

                // Longest common prefix of the raw token and its stem, so the fragment is a prefix
                // of every spelling that shares the stem.
                var common = 0;

                // Example: "policies" stems to "policy"; the two share "polic", so the fragment is
                // "polic", which matches both spellings as a prefix.
                while (common < raw.Length && common < shared.Length && raw[common] == shared[common])
                    common++;

                // Example: "flies" stems to "fly" and shares only "fl", so the fragment is "fl",
                // which matches "fly" too; a two-letter token such as "go" stays "go".
                var fragment = raw[..common];

                if (!fragments.Contains(fragment))
                    fragments.Add(fragment);
            }

            return fragments;
        }

        /// <summary>
        /// Six-rule cascade — conservative stemming that never explodes a short
        /// token ("bus", "guess", "conduct" survive intact):
        /// ies→y (len>4), sses→ss, uses→us, ing (len>5) strip, ed (len>4) strip,
        /// trailing s (len>3 and not -ss/-us/-is).
        /// </summary>
        public static string Stem(string token)
        {
            // Rules are tried in order and the first match wins, so "classes" hits the sses rule
            // and becomes "class" instead of losing only its final s.
            if (token.Length > 4 && token.EndsWith("ies", StringComparison.Ordinal))
                return token[..^3] + "y";

            if (token.Length > 4 && token.EndsWith("sses", StringComparison.Ordinal))
                return token[..^2];

            if (token.Length > 4 && token.EndsWith("uses", StringComparison.Ordinal))
                return token[..^2];

            // Example: "meeting" becomes "meet", while the five-letter "thing" is kept as it is.
            if (token.Length > 5 && token.EndsWith("ing", StringComparison.Ordinal))
                return token[..^3];

            if (token.Length > 4 && token.EndsWith("ed", StringComparison.Ordinal))
                return token[..^2];

            // Example: "goals" becomes "goal", while "status" and "analysis" keep their final s.
            if (token.Length > 3
                && token.EndsWith('s')
                && !token.EndsWith("ss", StringComparison.Ordinal)
                && !token.EndsWith("us", StringComparison.Ordinal)
                && !token.EndsWith("is", StringComparison.Ordinal))
                return token[..^1];

            return token;
        }

        /// <summary>
        /// BM25 relevance of one row. <paramref name="documentFrequency"/> counts the
        /// rows CONTAINING the term (computed off the SAME filtered scope);
        /// <paramref name="documentCount"/> / <paramref name="averageLength"/> describe
        /// that scope. Query-only terms add exactly zero — querying "vacation" against
        /// a row never mentioning it ranks that row below every mention.
        /// </summary>
        public static double Bm25(IReadOnlyDictionary<string, double> termFrequencies,
                                  double length,
                                  IEnumerable<string> queryTerms,
                                  Func<string, int> documentFrequency,
                                  int documentCount,
                                  double averageLength)
        {
            var score = 0.0;
            // An average below 1, such as 0 for an empty scope, is treated as 1 so the length
            // ratio never divides by zero.
            var safeAverage = Math.Max(1d, averageLength);

            foreach (var term in queryTerms)
            {
                // Only terms present in the row add to the score, so documentFrequency is called
                // for those terms alone.
                if (!termFrequencies.TryGetValue(term, out var frequency))
                    continue;

                // Example: with 10 rows and the term in 1 of them, idf is ln(1 + 9.5/1.5) ≈ 1.99;
                // with the term in all 10, it is ln(1 + 0.5/10.5) ≈ 0.05.
                var documentFrequencyValue = documentFrequency(term);

                // Smoothed idf is strictly non-negative — no negative-idf cliff.
                var idf = Math.Log(1d + (documentCount - documentFrequencyValue + 0.5)
                                    / (documentFrequencyValue + 0.5));

                // 2.2 equals K1 + 1. Example: frequency 2 at average length gives 1.99 × 2 × 2.2 /
                // (2 + 1.2) ≈ 2.74.
                score += idf * frequency * 2.2
                       / (frequency + K1 * (1 - B + B * length / safeAverage));
            }

            return score;
        }

        /// <summary>
        /// Inline context preview: whitespace-collapsed, cut at
        /// <see cref="SnippetLength"/> starting a little before the first query
        /// term.
        /// </summary>
        public static string Snippet(string? text, IReadOnlyCollection<string> queryTerms)
        {
            var cleaned = Whitespace.Replace(text ?? string.Empty, " ").Trim();

            // Short text is returned whole, with no ellipses.
            if (cleaned.Length <= SnippetLength)
                return cleaned;

            var start = 0;

            foreach (Match match in TokenPattern.Matches(cleaned))
            {
                // Tokens are stemmed here but not stop-filtered, so queryTerms must already be
                // stemmed, as Terms produces them.
                if (queryTerms.Contains(Stem(match.Value.ToLowerInvariant())))
                {
                    start = Math.Max(0, match.Index - 60);

                    break;
                }
            }

            // Example: for 1000 characters and a match at index 980, start 920 is clamped to 720
            // so the slice stays full length; with no match, start stays at 0.
            start = Math.Min(start, cleaned.Length - SnippetLength);

            var slice = cleaned.Substring(start, SnippetLength).Trim();
            var prefix = start > 0 ? "..." : string.Empty;
            // Ellipses mark cut ends only; the Trim above can leave the slice slightly shorter
            // than SnippetLength.
            var suffix = start + SnippetLength < cleaned.Length ? "..." : string.Empty;

            return prefix + slice + suffix;
        }
    }
}
