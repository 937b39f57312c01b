/*
 * Assigns each ranked artifact an evidence token budget by pin status and rank, and trims text to
 * fit by estimating four characters per token.
 */
using System;
using System.Linq;
using Attain.Module.Sources.Contract;

namespace Attain.Module.Sources.Core.ArtifactScoring
{
    public static class TokenBudgetAllocator
    {
        public const int TotalEvidenceBudget = 4000;
        public const int PinnedArtifactBudget = 600;
        public const int TopRankedBudget = 400;
        public const int MidTierBudget = 200;
        public const int MinimumBudget = 80;
        public const int TopRankedCount = 3;

        public static int CalculateTokenBudget(
            System.Collections.Generic.IReadOnlyList<RankedArtifact> allRanked,
            int itemIndex)
        {
            if (allRanked[itemIndex].IsAnyPinned)
                return PinnedArtifactBudget;

            // The rank counts only unpinned items up to and including this index. The first three
            // get 400, items in the list's first half get 200, and the rest get 80. Example: with
            // ten unpinned items, index 4 is rank 5 and gets 200, while index 5 gets 80.
            int unpinnedRank = allRanked.Take(itemIndex + 1).Count(r => !r.IsAnyPinned);

            if (unpinnedRank <= TopRankedCount)
                return TopRankedBudget;

            int totalCount = allRanked.Count;
            if (itemIndex < totalCount / 2)
                return MidTierBudget;

            return MinimumBudget;
        }

        public static int CalculateTokenBudget(
            double finalScore,
            bool isAnyPinned,
            int rankPosition)
        {
            if (isAnyPinned)
                return PinnedArtifactBudget;

            // Ranks 1 to 3 get 400, ranks 4 and 5 get 200, and later ranks get 80.
            if (rankPosition <= TopRankedCount)
                return TopRankedBudget;

            if (rankPosition <= 5)
                return MidTierBudget;

            return MinimumBudget;
        }

        public static string TruncateToTokens(string text, int maxTokens)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            int maxChars = maxTokens * 4;

            if (text.Length <= maxChars)
                return text;

            string truncated = text[..maxChars];
            int lastSentenceEnd = Math.Max(
                truncated.LastIndexOf(". "),
                Math.Max(truncated.LastIndexOf("! "),
                    truncated.LastIndexOf("? ")));

            // If a sentence end lies past the midpoint of the cut, the text is kept through that
            // punctuation. Otherwise the raw cut is kept. Both append "...".
            if (lastSentenceEnd > maxChars / 2)
                return truncated[..(lastSentenceEnd + 1)].Trim() + "...";

            return truncated.TrimEnd() + "...";
        }

        public static int EstimateTokenCount(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            // This uses integer division, so 10 characters estimate 2 tokens.
            return text.Length / 4;
        }
    }
}
