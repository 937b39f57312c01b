/*
 * Turns free text into lower-case tokens: a regex finds runs of letters and digits that may be
 * joined by '-', '_' or '.', and SplitWords breaks each run at those joiners and drops stop words.
 * Normalize applies this to a query and adds identifier tokens and word-pair bigrams, while the
 * TokenizeField family applies the same splitting to stored text, file names and URLs so that both
 * sides yield matching tokens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Attain.Module.Sources.Core.ArtifactScoring
{
    /// <summary>
    /// Splits queries and the scored fields into the same lower-case tokens, so that
    /// <see cref="ArtifactScorer"/> compares like with like.
    /// </summary>
    public static class QueryNormalizer
    {
        /// <summary>
        /// A joiner counts only between two letter-or-digit runs, so "ach-42" is one match while
        /// "a--b" gives the two matches "a" and "b".
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"[\p{L}\p{Nd}]+(?:[-_.][\p{L}\p{Nd}]+)*", RegexOptions.Compiled);

        private static readonly HashSet<string> StopWords = new HashSet<string>
        {
            "a", "an", "and", "are", "as", "at", "be", "by", "for", "from", "how", "in", "is", "it",
            "of", "on", "or", "that", "the", "this", "to", "was", "what", "when", "where", "which",
            "who", "why", "with"
        };

        public static NormalizedQuery Normalize(string query)
        {
            var result = new NormalizedQuery();

            // Example: "How is ACH-42 linked" yields the must-have token "ach-42", the unigrams
            // ach, 42 and linked, and the bigrams "ach 42" and "42 linked".
            foreach (Match match in TokenPattern.Matches((query ?? string.Empty).ToLowerInvariant()))
            {
                var raw = match.Value;

                // Identifiers such as "inc0012345" or "ach-42" must appear as written.
                if (raw.Any(char.IsLetter) && raw.Any(char.IsDigit) && !result.MustHaveTokens.Contains(raw))
                    result.MustHaveTokens.Add(raw);

                result.Unigrams.AddRange(SplitWords(raw));
            }

            // Bigrams are built after stop words are dropped but before duplicates are removed, so
            // a bigram can join two words that a stop word separated.
            for (int i = 0; i < result.Unigrams.Count - 1; i++)
                result.Bigrams.Add(result.Unigrams[i] + " " + result.Unigrams[i + 1]);

            var distinct = result.Unigrams.Distinct().ToList();
            result.Unigrams.Clear();
            result.Unigrams.AddRange(distinct);

            return result;
        }

        public static List<string> TokenizeField(string text)
        {
            var tokens = new List<string>();
            foreach (Match match in TokenPattern.Matches((text ?? string.Empty).ToLowerInvariant()))
                tokens.AddRange(SplitWords(match.Value));
            return tokens;
        }

        public static List<string> TokenizeFileName(string fileName)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
            // The extension is stripped first, so "ach-42_report.v2.pdf" gives the tokens ach, 42,
            // report and v2.
            return TokenizeField(name.Replace('_', ' ').Replace('-', ' ').Replace('.', ' '));
        }

        public static List<string> TokenizeUrl(string url)
        {
            var text = url ?? string.Empty;
            // An absolute URL keeps only its host and path, so the scheme, query and fragment
            // never become tokens; any other text is tokenized as given.
            if (System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri))
                text = uri.Host + " " + uri.AbsolutePath;
            return TokenizeField(text.Replace('/', ' ').Replace('_', ' ').Replace('-', ' ').Replace('.', ' '));
        }

        private static IEnumerable<string> SplitWords(string token)
        {
            return token
                .Split(new[] { '-', '_', '.' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Where(word => !StopWords.Contains(word));
        }
    }
}
