/*
 * Names the summary types as string constants and tells whether a given type belongs to the
 * typed-extraction group.
 */
using System;

namespace Attain.Module.Sources.Contract
{
    public static class SourceSummaryTypeRef
    {
        public const string Short = "Short";
        public const string Detailed = "Detailed";
        public const string Goals = "Goals";
        public const string Commitments = "Commitments";
        public const string Owners = "Owners";
        public const string Risks = "Risks";
        public const string Decisions = "Decisions";
        public const string Custom = "Custom";

        /// <summary>
        /// Short, Detailed and Custom are not part of this group.
        /// </summary>
        public static readonly string[] TypedExtractionTypes =
        {
            Goals, Commitments, Owners, Risks, Decisions
        };

        /// <summary>
        /// Uses ordinal, case-sensitive matching, so IsTypedExtraction("Risks") is true, while
        /// "risks", "Short", an empty string or null give false.
        /// </summary>
        public static bool IsTypedExtraction(string summaryType) =>
            !string.IsNullOrEmpty(summaryType) &&
            Array.IndexOf(TypedExtractionTypes, summaryType) >= 0;
    }
}
