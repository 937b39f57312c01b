/*
 * Shape of an assembled working set: a package of sources and records under a token budget, token
 * totals split by kind, and diagnostics about truncation and excluded items. Each source and
 * record carries content at a named fidelity level; the short-summary token count is a plain int,
 * while the detailed and full-text token counts are nullable, so those levels can be left
 * unfilled.
 */
namespace Attain.Module.Sources.Contract.Models
{
    public class WorkingSetPackageModel
    {
        // Metadata
        public string PackageId { get; set; } = string.Empty;
        public DateTime GeneratedAt { get; set; }
        /// <summary>
        /// TotalTokens sits beside SourceTokens and RecordTokens; nothing in this model enforces
        /// that they add up or stay within TokenBudget.
        /// </summary>
        public int TotalTokens { get; set; }
        public int SourceTokens { get; set; }
        public int RecordTokens { get; set; }
        public int TokenBudget { get; set; }

        // Contents
        public List<WorkingSetSourceModel> Sources { get; set; } = new();
        public List<WorkingSetRecordModel> Records { get; set; } = new();

        // Diagnostics
        public bool IsTruncated { get; set; }
        /// <summary>
        /// TruncationReasons holds free-text entries and starts empty; the excluded counts are
        /// separate properties and are not kept consistent with it here.
        /// </summary>
        public List<string> TruncationReasons { get; set; } = new();
        public int ExcludedSourceCount { get; set; }
        public int ExcludedRecordCount { get; set; }
    }

    public class WorkingSetSourceModel
    {
        public int SourceId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; }
        public string SourceType { get; set; }
        public int AuthorityRank { get; set; }
        public DateTime? AcceptedAt { get; set; }

        // Content (variable fidelity)
        public string ShortSummary { get; set; }
        public int ShortSummaryTokens { get; set; }
        public string DetailedSummary { get; set; }
        public int? DetailedSummaryTokens { get; set; }
        public string FullText { get; set; }
        public int? FullTextTokens { get; set; }
        /// <summary>
        /// FidelityLevel is a free string naming which content level is filled; this model defines
        /// no fixed set of values.
        /// </summary>
        public string FidelityLevel { get; set; }
    }

    public class WorkingSetRecordModel
    {
        public int RecordId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; }
        public string ItemType { get; set; }
        public string Status { get; set; }

        // Linked Sources (for context)
        public List<int> LinkedSourceIds { get; set; } = new();

        // Content (variable fidelity)
        public string ShortSummary { get; set; }
        public int ShortSummaryTokens { get; set; }
        public string DetailedContent { get; set; }
        public int? DetailedContentTokens { get; set; }
        public string FidelityLevel { get; set; }
        public DateTime? LastEvaluatedAt { get; set; }
    }
}
