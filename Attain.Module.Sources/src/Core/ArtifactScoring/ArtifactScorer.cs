/*
 * Ranks artifacts from accepted sources against a free-text query. RankArtifacts gathers the
 * artifacts and links each one to its source. ScoreArtifact then scores each one as a
 * length-normalized lexical score plus authority, recency and pin boosts. Results below the
 * configured minimum are dropped and the rest are sorted by score, highest first.
 * ApplyDiversityCap fills up to MaxResults slots in three priority passes, skipping near-duplicate
 * files and limiting how many items one source may contribute. Every boost also appends a reason
 * code, so each final score can be explained.
 */
using System.Collections.Generic;

namespace Attain.Module.Sources.Core.ArtifactScoring
{
    using System;
    using System.Linq;
    using Attain.Module.Sources.Contract;

    public static class ArtifactScorer
    {
        public static IReadOnlyList<RankedArtifact> RankArtifacts(
            IReadOnlyList<SourceCandidate> sources,
            string query,
            RankingConfig config)
        {
            ArgumentNullException.ThrowIfNull(sources);
            ArgumentNullException.ThrowIfNull(config);

            // A null query counts as empty. If normalization yields no unigrams, nothing could
            // match, so an empty list returns before any source is read.
            NormalizedQuery normalizedQuery = QueryNormalizer.Normalize(query ?? string.Empty);

            if (normalizedQuery.Unigrams.Count == 0)
                return new List<RankedArtifact>();

            List<ArtifactCandidate> allArtifacts = new List<ArtifactCandidate>();

            foreach (SourceCandidate source in sources)
            {
                if (!source.Accepted)
                    continue;

                foreach (ArtifactCandidate artifact in source.Artifacts)
                {
                    // This writes a back-reference onto the caller's artifact objects. The scoring
                    // methods read it to reach the source's title, description, summary, authority
                    // level and pin flag.
                    artifact.Source = source;
                    allArtifacts.Add(artifact);
                }
            }

            if (allArtifacts.Count == 0)
                return new List<RankedArtifact>();

            // The filter applies to the full score, boosts included. A pinned artifact with no
            // lexical match therefore passes any MinScore below its pin boost.
            List<RankedArtifact> scored = allArtifacts
                .Select(artifact => ScoreArtifact(artifact, normalizedQuery))
                .Where(ranked => ranked.FinalScore >= config.MinScore)
                .ToList();

            // List.Sort is not stable, so equal scores keep no guaranteed order. Each diversity
            // pass takes items in this descending order.
            scored.Sort((a, b) => b.FinalScore.CompareTo(a.FinalScore));

            return ApplyDiversityCap(scored, config.MaxResults);
        }

        /// <summary>
        /// The final score is the plain sum of five parts, and each part is also kept on the
        /// result. Example: lexical 4.2, authority level 45 (10.0), accepted 10 days ago (6.0) and
        /// a pinned source (60) on an unpinned artifact give 80.2.
        /// </summary>
        private static RankedArtifact ScoreArtifact(
            ArtifactCandidate artifact,
            NormalizedQuery query)
        {
            List<string> reasons = new List<string>();
            SourceCandidate? source = artifact.Source;

            double lexical = ComputeLexicalScore(artifact, source, query, reasons);

            double authority = 0;
            if (source != null)
                authority = GetAuthorityBoost(source.AuthorityLevel, reasons);

            double recency = 0;
            if (source != null && source.Accepted)
                recency = GetRecencyBoost(source.AcceptedAt, reasons);

            double sourcePinned = 0;
            if (source != null && source.IsPinned)
            {
                sourcePinned = 60;
                reasons.Add("SOURCE_PINNED");
            }

            double artifactPinned = 0;
            if (artifact.IsPinned)
            {
                artifactPinned = 100;
                reasons.Add("ARTIFACT_PINNED");
            }

            double final = lexical + authority + recency + sourcePinned + artifactPinned;

            return new RankedArtifact
            {
                Artifact = artifact,
                FinalScore = final,
                LexicalScore = lexical,
                AuthorityBoost = authority,
                RecencyBoost = recency,
                SourcePinnedBoost = sourcePinned,
                ArtifactPinnedBoost = artifactPinned,
                ReasonCodes = reasons
            };
        }

        /// <summary>
        /// Sums weighted hit counts over six token fields, then adds an identifier bonus and a
        /// proximity bonus, and finally divides by a length factor. Weights fall from the source
        /// title (5 per phrase, 3 per token) down to file or URL tokens (0.8 each). A term repeated
        /// within one field counts once, because each field is reduced to a set.
        /// </summary>
        private static double ComputeLexicalScore(
            ArtifactCandidate artifact,
            SourceCandidate? source,
            NormalizedQuery query,
            List<string> reasons)
        {
            double score = 0;

            List<string> titleTokens = source != null
                ? QueryNormalizer.TokenizeField(source.Title ?? string.Empty)
                : new List<string>();

            List<string> sourceDescTokens = source != null
                ? QueryNormalizer.TokenizeField(source.Description ?? string.Empty)
                : new List<string>();

            List<string> sourceSummaryTokens = source != null
                ? QueryNormalizer.TokenizeField(source.SummaryText ?? string.Empty)
                : new List<string>();

            List<string> summaryTokens = QueryNormalizer.TokenizeField(artifact.SummaryText ?? string.Empty);
            List<string> tagTokens = QueryNormalizer.TokenizeField(artifact.Tags ?? string.Empty);
            List<string> fileTokens = GetFileTokens(artifact);

            int titlePhraseCount = CountPhraseHits(titleTokens, query.Bigrams);
            int titleTokenCount = CountTokenHits(titleTokens, query.Unigrams);
            score += titlePhraseCount * 5.0;
            score += titleTokenCount * 3.0;
            // The title records a phrase-hit reason in preference to a token-hit reason. Later
            // fields add a reason only for phrase hits, though their token hits still add to the
            // score.
            if (titlePhraseCount > 0)
                reasons.Add("SRC_TITLE_PHRASE_HIT");
            else if (titleTokenCount > 0)
                reasons.Add("SRC_TITLE_TOKEN_HIT");

            int descPhraseCount = CountPhraseHits(sourceDescTokens, query.Bigrams);
            int descTokenCount = CountTokenHits(sourceDescTokens, query.Unigrams);
            score += descPhraseCount * 3.0;
            score += descTokenCount * 2.0;
            if (descPhraseCount > 0)
                reasons.Add("SRC_DESC_PHRASE_HIT");

            int summaryPhraseCount = CountPhraseHits(summaryTokens, query.Bigrams);
            int summaryTokenCount = CountTokenHits(summaryTokens, query.Unigrams);
            score += summaryPhraseCount * 2.5;
            score += summaryTokenCount * 1.5;
            if (summaryPhraseCount > 0)
                reasons.Add("ART_SUMMARY_PHRASE_HIT");

            int srcSummaryPhraseCount = CountPhraseHits(sourceSummaryTokens, query.Bigrams);
            int srcSummaryTokenCount = CountTokenHits(sourceSummaryTokens, query.Unigrams);
            score += srcSummaryPhraseCount * 2.0;
            score += srcSummaryTokenCount * 1.0;
            if (srcSummaryPhraseCount > 0)
                reasons.Add("SRC_SUMMARY_PHRASE_HIT");

            int tagCount = CountTokenHits(tagTokens, query.Unigrams);
            score += tagCount * 1.0;
            if (tagCount > 0)
                reasons.Add("TAG_HIT");

            int fileCount = CountTokenHits(fileTokens, query.Unigrams);
            score += fileCount * 0.8;
            if (fileCount > 0)
                reasons.Add("FILENAME_TOKEN_HIT");

            // The raw fields, the URL included, are joined without separators and lowercased for
            // an ordinal substring test.
            string allText = ((source?.Title ?? string.Empty) +
                              (source?.Description ?? string.Empty) +
                              (source?.SummaryText ?? string.Empty) +
                              (artifact.SummaryText ?? string.Empty) +
                              (artifact.Tags ?? string.Empty) +
                              (artifact.FileName ?? string.Empty) +
                              (artifact.Url ?? string.Empty)).ToLowerInvariant();

            // The break caps this bonus at 50 however many must-have tokens match. The reason code
            // names the first token that matched.
            foreach (string must in query.MustHaveTokens)
            {
                if (allText.Contains(must, StringComparison.Ordinal))
                {
                    score += 50;
                    reasons.Add("ID_HIT:" + must.ToUpperInvariant());
                    break;
                }
            }

            if (HasProximityMatch(summaryTokens, query.Unigrams))
            {
                score += 5;
                reasons.Add("PROXIMITY_HIT");
            }

            // Only the two summary fields set the divisor. Example: 300 + 300 summary tokens give
            // sqrt(1 + 600/200) = 2, halving the score. With no summary tokens the divisor is 1.
            int totalTokens = summaryTokens.Count + sourceSummaryTokens.Count;
            double lengthNorm = Math.Sqrt(1.0 + totalTokens / 200.0);
            score = score / lengthNorm;

            return score;
        }

        /// <summary>
        /// Builds the field's adjacent pairs joined by one space and counts the query bigrams found
        /// among them. Example: [cache, miss, rate] yields "cache miss" and "miss rate".
        /// </summary>
        private static int CountPhraseHits(List<string> fieldTokens, List<string> queryBigrams)
        {
            if (fieldTokens.Count < 2 || queryBigrams.Count == 0)
                return 0;

            HashSet<string> fieldBigrams = new HashSet<string>();
            for (int i = 0; i < fieldTokens.Count - 1; i++)
                fieldBigrams.Add(fieldTokens[i] + " " + fieldTokens[i + 1]);

            int hits = 0;
            foreach (string bigram in queryBigrams)
            {
                if (fieldBigrams.Contains(bigram))
                    hits++;
            }

            return hits;
        }

        private static int CountTokenHits(List<string> fieldTokens, List<string> queryUnigrams)
        {
            if (fieldTokens.Count == 0 || queryUnigrams.Count == 0)
                return 0;

            HashSet<string> fieldSet = new HashSet<string>(fieldTokens);
            return queryUnigrams.Count(fieldSet.Contains);
        }

        /// <summary>
        /// Returns true when a window of up to 12 consecutive summary tokens holds two positions
        /// whose tokens are query unigrams. Positions are counted, not distinct terms, so "disk" at
        /// positions 3 and 9 alone qualifies.
        /// </summary>
        private static bool HasProximityMatch(
            List<string> fieldTokens,
            List<string> queryUnigrams)
        {
            if (fieldTokens.Count < 2 || queryUnigrams.Count < 2)
                return false;

            HashSet<string> querySet = new HashSet<string>(queryUnigrams);
            const int proximityWindow = 12;

            for (int i = 0; i <= fieldTokens.Count - 2; i++)
            {
                int windowEnd = Math.Min(i + proximityWindow, fieldTokens.Count);
                int matchesInWindow = 0;

                for (int j = i; j < windowEnd; j++)
                {
                    if (!querySet.Contains(fieldTokens[j]))
                        continue;

                    matchesInWindow++;
                    if (matchesInWindow >= 2)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The boost is linear with no clamp. Level 45 gives 10 and level 90 gives 20, while levels
        /// above 90 exceed 20. The reason code is added even when the boost is zero.
        /// </summary>
        private static double GetAuthorityBoost(int level, List<string> reasons)
        {
            double boost = level / 90.0 * 20.0;
            reasons.Add("AUTHORITY:" + level);
            return boost;
        }

        private static double GetRecencyBoost(DateTime acceptedAt, List<string> reasons)
        {
            double days = (DateTime.UtcNow - acceptedAt).TotalDays;

            double boost;
            // The boost is tiered: up to 7 days gives 10, up to 30 gives 6, up to 90 gives 3, and
            // older gives 0. A future acceptedAt gives negative days and so the top tier.
            if (days <= 7)
                boost = 10.0;
            else if (days <= 30)
                boost = 6.0;
            else if (days <= 90)
                boost = 3.0;
            else
                boost = 0.0;

            if (boost > 0.0)
                reasons.Add("RECENT");

            return boost;
        }

        /// <summary>
        /// Three passes run over the sorted list. The first takes self-pinned artifacts with no
        /// per-source limit. The second takes other IsAnyPinned items, at most 4 per source. The
        /// third takes the rest, at most 2 per source. Source counts and chosen files carry across
        /// passes, so earlier picks use up later caps. A topK of zero or less yields an empty list.
        /// </summary>
        private static List<RankedArtifact> ApplyDiversityCap(
            List<RankedArtifact> scored,
            int topK)
        {
            List<RankedArtifact> result = new List<RankedArtifact>();
            Dictionary<int, int> sourceCount = new Dictionary<int, int>();
            List<List<string>> usedFiles = new List<List<string>>();

            foreach (RankedArtifact item in scored.Where(s => s.Artifact.IsPinned))
            {
                if (result.Count >= topK)
                    break;
                // A near-duplicate is skipped, not deferred, and it never takes up a source slot.
                if (IsDuplicateFile(item.Artifact, usedFiles))
                    continue;

                AddToResult(item, result, sourceCount, usedFiles);
            }

            foreach (RankedArtifact item in scored.Where(s => !s.Artifact.IsPinned && s.IsAnyPinned))
            {
                if (result.Count >= topK)
                    break;
                if (IsDuplicateFile(item.Artifact, usedFiles))
                    continue;
                if (IsOverSourceCap(item, sourceCount, pinned: true))
                    continue;

                AddToResult(item, result, sourceCount, usedFiles);
            }

            foreach (RankedArtifact item in scored.Where(s => !s.IsAnyPinned))
            {
                if (result.Count >= topK)
                    break;
                if (IsDuplicateFile(item.Artifact, usedFiles))
                    continue;
                if (IsOverSourceCap(item, sourceCount, pinned: false))
                    continue;

                AddToResult(item, result, sourceCount, usedFiles);
            }

            return result;
        }

        private static bool IsOverSourceCap(
            RankedArtifact item,
            Dictionary<int, int> sourceCount,
            bool pinned)
        {
            int cap = pinned ? 4 : 2;
            // A source not seen yet counts as 0.
            _ = sourceCount.TryGetValue(item.Artifact.SourceId, out int count);
            return count >= cap;
        }

        private static void AddToResult(
            RankedArtifact item,
            List<RankedArtifact> result,
            Dictionary<int, int> sourceCount,
            List<List<string>> usedFiles)
        {
            result.Add(item);
            _ = sourceCount.TryGetValue(item.Artifact.SourceId, out int current);
            sourceCount[item.Artifact.SourceId] = current + 1;
            // An artifact with neither a file name nor a URL stores an empty list here, which
            // IsDuplicateFile skips.
            usedFiles.Add(GetFileTokens(item.Artifact));
        }

        private static List<string> GetFileTokens(ArtifactCandidate artifact)
        {
            // The URL is tokenized only when the file name is null or whitespace.
            if (!string.IsNullOrWhiteSpace(artifact.FileName))
                return QueryNormalizer.TokenizeFileName(artifact.FileName);
            if (!string.IsNullOrWhiteSpace(artifact.Url))
                return QueryNormalizer.TokenizeUrl(artifact.Url);
            return new List<string>();
        }

        /// <summary>
        /// An artifact is a duplicate when its distinct file tokens reach a Jaccard similarity of
        /// 0.8 with any chosen item. Example: {sales, report, draft, final, pdf} against {sales,
        /// report, draft, pdf} shares 4 of 5 tokens (0.8), so it is a duplicate. An artifact with
        /// no tokens never counts as one.
        /// </summary>
        private static bool IsDuplicateFile(
            ArtifactCandidate artifact,
            List<List<string>> usedFiles)
        {
            List<string> fileTokens = GetFileTokens(artifact);
            HashSet<string> fileSet = new HashSet<string>(fileTokens);

            if (fileSet.Count == 0 || usedFiles.Count == 0)
                return false;

            foreach (List<string> used in usedFiles)
            {
                if (used.Count == 0)
                    continue;

                HashSet<string> usedSet = new HashSet<string>(used);
                int intersection = fileSet.Count(usedSet.Contains);
                int union = fileSet.Union(usedSet).Count();
                double jaccard = union > 0 ? (double)intersection / union : 0.0;

                if (jaccard >= 0.8)
                    return true;
            }

            return false;
        }
    }
}
